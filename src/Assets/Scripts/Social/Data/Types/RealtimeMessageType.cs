namespace Assets.Scripts.Social.Data.Types
{
    /// <summary>
    /// The kinds of message the realtime channel pushes to a player.
    /// </summary>
    public enum RealtimeMessageType
    {
        Error,
        Matchmake,
        Squad
    }
}
