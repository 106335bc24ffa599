namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Tells the meta server that a player joined this game server.
    /// </summary>
    public class InternalLoginRequest
    {
        public string token { get; set; }

        public string internalSessionId { get; set; }

        public string externalSessionId { get; set; }

        public bool existingSession { get; set; }
    }
}
