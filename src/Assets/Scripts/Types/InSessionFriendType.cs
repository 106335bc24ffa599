namespace Assets.Scripts.Types
{
    /// <summary>
    /// How another player in the session relates to the local player; sent as Int32.
    /// </summary>
    public enum InSessionFriendType
    {
        Friend,
        SquadMate
    }
}
