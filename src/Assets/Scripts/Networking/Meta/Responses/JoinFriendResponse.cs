using Assets.Scripts.Networking.Meta.Objects;

namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// Where to connect to play with a friend.
    /// </summary>
    public class JoinFriendResponse : BaseResponse
    {
        public FriendMatchmakeData Matchmake { get; set; }
    }
}
