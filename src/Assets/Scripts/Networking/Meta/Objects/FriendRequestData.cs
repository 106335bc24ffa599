namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// A friend request waiting for the player's answer.
    /// </summary>
    public class FriendRequestData : BaseFriendData
    {
    }
}
