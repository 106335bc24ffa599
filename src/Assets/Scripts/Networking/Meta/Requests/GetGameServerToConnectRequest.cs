namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Asks for a game server to play on (IgnoreGl: not through GameLift).
    /// </summary>
    public class GetGameServerToConnectRequest : BaseUserRequest
    {
        public bool IgnoreGl { get; set; }

        public string Version { get; set; }

        public GetGameServerToConnectRequest(string sessionToken) : base(sessionToken)
        {
        }
    }
}
