namespace Assets.Scripts.Networking.Meta.Types
{
    /// <summary>
    /// Status the meta server puts in every reply. Ok is 0, the default, so a reply built without a
    /// status (the game server's dev-mode fakes) counts as ok.
    /// </summary>
    public enum StatusCodeType
    {
        Ok = 0,
        GeneralError = 1,
        InvalidGameVersion = 2,
        InsufficientResources = 3,
        InsufficientAmountForLevelUp = 4,
        InsufficientCashForLevelUp = 5,
        IapFailed = 6,
        FriendIsOffline = 7,
        FriendInSquad = 8,
        FriendInLobby = 9,
        GameSessionFull = 10
    }
}
