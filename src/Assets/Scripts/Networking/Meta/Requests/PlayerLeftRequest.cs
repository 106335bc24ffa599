namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Tells the meta server that a player left this game server.
    /// </summary>
    public class PlayerLeftRequest
    {
        public string internalSessionId { get; set; }

        public string externalSessionId { get; set; }
    }
}
