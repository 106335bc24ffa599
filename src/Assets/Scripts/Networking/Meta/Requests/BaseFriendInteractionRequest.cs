namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// A request about another player, named by their id.
    /// </summary>
    public class BaseFriendInteractionRequest : BaseUserRequest
    {
        public string FriendId { get; set; }

        public BaseFriendInteractionRequest(string sessionToken, string friendId) : base(sessionToken)
        {
            FriendId = friendId;
        }
    }
}
