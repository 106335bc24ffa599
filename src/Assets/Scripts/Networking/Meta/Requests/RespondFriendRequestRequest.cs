/*
 * A request body that adds the chosen FriendRequestActionType to the session token and friend id
 * its base class takes; all three are set in the constructor.
 */
using Assets.Scripts.Networking.Meta.Types;

namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Answers a friend request.
    /// </summary>
    public class RespondFriendRequestRequest : BaseFriendInteractionRequest
    {
        public FriendRequestActionType Action { get; set; }

        public RespondFriendRequestRequest(string sessionToken, string friendId, FriendRequestActionType action)
            : base(sessionToken, friendId)
        {
            Action = action;
        }
    }
}
