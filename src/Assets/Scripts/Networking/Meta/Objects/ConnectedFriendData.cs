using Assets.Scripts.Networking.Meta.Types;

namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// A friend, with their presence and arena.
    /// </summary>
    public class ConnectedFriendData : BaseFriendData
    {
        public FriendConnectivityStatusType Status { get; set; }

        public int Arena { get; set; }
    }
}
