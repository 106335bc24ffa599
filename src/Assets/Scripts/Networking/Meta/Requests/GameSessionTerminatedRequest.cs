namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Tells the meta server that this game session ended.
    /// </summary>
    public class GameSessionTerminatedRequest
    {
        public string internalSessionId { get; set; }
    }
}
