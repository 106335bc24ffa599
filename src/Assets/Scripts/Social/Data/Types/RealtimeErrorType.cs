namespace Assets.Scripts.Social.Data.Types
{
    /// <summary>
    /// Why the realtime channel reports an error.
    /// </summary>
    public enum RealtimeErrorType
    {
        SquadError,
        Timeout
    }
}
