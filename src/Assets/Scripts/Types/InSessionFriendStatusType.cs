namespace Assets.Scripts.Types
{
    /// <summary>
    /// A friend's change of presence in the session; sent as Int32.
    /// </summary>
    public enum InSessionFriendStatusType
    {
        Joined,
        TimedOut
    }
}
