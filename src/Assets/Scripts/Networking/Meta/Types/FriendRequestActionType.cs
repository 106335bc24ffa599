namespace Assets.Scripts.Networking.Meta.Types
{
    /// <summary>
    /// Answer to a friend request.
    /// </summary>
    public enum FriendRequestActionType
    {
        Accept,
        Ignore,
        Block
    }
}
