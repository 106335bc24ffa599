namespace Assets.Scripts.Networking.Meta.Types
{
    /// <summary>
    /// A friend's presence in the friends list.
    /// </summary>
    public enum FriendConnectivityStatusType
    {
        Online,
        Offline,
        InSquad
    }
}
