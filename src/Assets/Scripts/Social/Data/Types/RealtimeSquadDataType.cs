namespace Assets.Scripts.Social.Data.Types
{
    /// <summary>
    /// What a squad message on the realtime channel reports.
    /// </summary>
    public enum RealtimeSquadDataType
    {
        Accept,
        Cancel,
        Invite,
        Reject
    }
}
