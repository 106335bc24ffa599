using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Player.Controller
{
    /// <summary>
    /// A player's part that is not itself a NetworkBehaviour but acts as one: it reaches its
    /// player's connections, and its proxy makes its network start-up calls when the player's
    /// controller starts on the server, on a client, and as the local player.
    /// </summary>
    public interface INetworkBehaviour
    {
        GameObject gameObject { get; }

        NetworkConnection connectionToClient { get; }

        NetworkConnection connectionToServer { get; }

        void OnStartServer();

        void OnStartClient();

        void OnStartLocalPlayer();
    }
}
