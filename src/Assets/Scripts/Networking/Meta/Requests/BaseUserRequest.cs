namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// A request made on behalf of a logged-in player, who is named by the session token.
    /// </summary>
    public class BaseUserRequest
    {
        public string SessionToken { get; set; }

        public BaseUserRequest(string sessionToken)
        {
            SessionToken = sessionToken;
        }
    }
}
