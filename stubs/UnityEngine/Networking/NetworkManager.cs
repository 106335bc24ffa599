// Stand-in for the engine's NetworkManager, written from this project's callers: it starts and stops the
// server, client or host and calls its virtuals in the engine's order (OnStartServer, then
// listening and the scene's objects spawned; OnStartClient; OnServerConnect and OnClientConnect when a
// client connects; OnServerReady; OnServerDisconnect / OnClientDisconnect when a connection closes).
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    /// <summary>
    /// StartHost makes the host's local client only after StartServer has listened and registered
    /// its handlers, and gives null if listening failed; StopHost shuts the server down before the
    /// client, and StopClient destroys the client's objects before shutting the client down.
    /// </summary>
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public float maxDelay = 0.01f;
        public bool runInBackground = true;
        public GameObject playerPrefab;
        public List<GameObject> spawnPrefabs = new List<GameObject>();
        public NetworkClient client;
        public ConnectionConfig connectionConfig { get; } = new ConnectionConfig();

        private void Awake()
        {
            singleton = this;
        }

        public bool StartServer()
        {
            singleton = this;
            RegisterPrefabs();
            OnStartServer();
            if (!NetworkServer.Listen(networkPort)) return false;
            NetworkServer.RegisterHandler(MsgType.Connect, m => OnServerConnect(m.conn));
            NetworkServer.RegisterHandler(MsgType.Disconnect, m => OnServerDisconnect(m.conn));
            NetworkServer.RegisterHandler(MsgType.Ready, m => OnServerReady(m.conn));
            NetworkServer.SpawnObjects();
            return true;
        }

        public NetworkClient StartClient() => StartClient(new NetworkClient());

        public NetworkClient StartHost()
        {
            return StartServer() ? StartClient(new NetworkClient(true)) : null;
        }

        private NetworkClient StartClient(NetworkClient newClient)
        {
            singleton = this;
            RegisterPrefabs();
            client = newClient;
            client.Handlers[MsgType.Connect] = m => OnClientConnect(m.conn);
            client.Handlers[MsgType.Disconnect] = m => OnClientDisconnect(m.conn);
            client.Connect(networkAddress, networkPort);
            OnStartClient(client);
            return client;
        }

        private void RegisterPrefabs()
        {
            if (playerPrefab != null) ClientScene.RegisterPrefab(playerPrefab);
            foreach (GameObject prefab in spawnPrefabs) ClientScene.RegisterPrefab(prefab);
        }

        public void StopServer()
        {
            if (NetworkServer.active) NetworkServer.Shutdown();
        }

        public void StopClient()
        {
            ClientScene.DestroyAllClientObjects();
            client?.Shutdown();
            client = null;
        }

        public void StopHost()
        {
            StopServer();
            StopClient();
        }

        public static void Shutdown()
        {
            singleton = null;
        }

        public virtual void OnStartServer() { }

        public virtual void OnStartClient(NetworkClient client) { }

        public virtual void OnServerConnect(NetworkConnection conn) { }

        public virtual void OnServerReady(NetworkConnection conn) => NetworkServer.SetClientReady(conn);

        /// <summary>Destroys the connection's players and the objects it owns.</summary>
        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            foreach (PlayerController player in conn.playerControllers)
                if (player.gameObject != null) NetworkServer.Destroy(player.gameObject);
            foreach (NetworkInstanceId id in conn.clientOwnedObjects ?? new HashSet<NetworkInstanceId>())
                NetworkServer.Destroy(NetworkServer.FindLocalObject(id));
            conn.playerControllers.Clear();
        }

        public virtual void OnClientConnect(NetworkConnection conn) => ClientScene.Ready(conn);

        public virtual void OnClientDisconnect(NetworkConnection conn) => StopClient();
    }

    public class ConnectionConfig
    {
        public byte NetworkDropThreshold = 5;
        public ushort PacketSize = 1440;
        public ushort MaxCombinedReliableMessageCount = 10;
        public ushort MaxCombinedReliableMessageSize = 100;
        public ushort MaxSentMessageQueueSize = 512;
        public uint DisconnectTimeout = 2000;
        public ConnectionAcksType AcksType = ConnectionAcksType.Acks32;
    }

    public enum ConnectionAcksType
    {
        Acks32 = 1,
        Acks64 = 2
    }

    /// <summary>The transport's clock and delays: the machine's clock (milliseconds since it started), the same in every
    /// program on it, so a delay is the time since the sender's timestamp.</summary>
    public static class NetworkTransport
    {
        public static int GetNetworkTimestamp() => Environment.TickCount;

        public static int GetRemoteDelayTimeMS(int hostId, int connectionId, int remoteTime, out byte error)
        {
            error = 0;
            return unchecked(GetNetworkTimestamp() - remoteTime);
        }

        public static int GetCurrentRTT(int hostId, int connectionId, out byte error)
        {
            error = 0;
            // The round-trip time is always 0 here and the error always 0, unlike the engine,
            // whose transport measures the round trip of the given connection.
            return 0;
        }
    }

    /// <summary>Keeps the channel each networked script registers, as the engine's script check does.</summary>
    public class NetworkCRC
    {
        internal static readonly Dictionary<string, int> Scripts = new Dictionary<string, int>();

        public static void RegisterBehaviour(string name, int channel) => Scripts[name] = channel;
    }
}
