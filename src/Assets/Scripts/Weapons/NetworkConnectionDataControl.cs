using System.Collections.Generic;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
    /// <summary>
    /// Decides which connections are sent a projectile. A shooter's client already shows its own
    /// predicted projectile, so the server's copy is kept from it: with exclude set the listed
    /// connections are left out, otherwise only they are sent it.
    /// </summary>
    public class NetworkConnectionDataControl : NetworkBehaviour
    {
        private readonly HashSet<NetworkConnection> _connections = new HashSet<NetworkConnection>();
        private bool _exclude;

        /// <summary>
        /// Set before the object is spawned, so the first observers are already chosen by it.
        /// </summary>
        public void Setup(bool exclude, params NetworkConnection[] connections)
        {
            _exclude = exclude;
            _connections.Clear();
            foreach (NetworkConnection connection in connections)
            {
                if (connection != null)
                {
                    _connections.Add(connection);
                }
            }
        }

        public override bool OnCheckObserver(NetworkConnection connection)
        {
            return _connections.Contains(connection) != _exclude;
        }

        public override bool OnRebuildObservers(HashSet<NetworkConnection> observers, bool initialize)
        {
            foreach (NetworkConnection connection in NetworkServer.connections)
            {
                if (connection != null && connection.isReady && OnCheckObserver(connection))
                {
                    observers.Add(connection);
                }
            }

            return true;
        }
    }
}
