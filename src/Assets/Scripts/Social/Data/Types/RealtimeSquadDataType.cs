namespace Assets.Scripts.Social.Data.Types
{
    /// <summary>
    /// Kinds of squad messages: an invite, the answers to it and its cancelling.
    /// </summary>
    public enum RealtimeSquadDataType
    {
        Invite,
        Accept,
        Reject,
        Cancel
    }
}
