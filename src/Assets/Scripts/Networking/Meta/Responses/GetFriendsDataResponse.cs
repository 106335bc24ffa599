using Assets.Scripts.Networking.Meta.Objects;

namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// The player's friends and the friend requests waiting for an answer.
    /// </summary>
    public class GetFriendsDataResponse : BaseResponse
    {
        public ConnectedFriendData[] Friends { get; set; }

        public FriendRequestData[] FriendRequests { get; set; }
    }
}
