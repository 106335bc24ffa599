// Stand-in for the engine's NetworkServer, written from this project's callers: listening (in-process, and on
// 127.0.0.1 at the port once dontListen is off, for clients in other programs), connections, handlers, readiness, players, spawning with net ids, destroying, commands, and the
// SyncVar updates sent to observers each frame.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        private static readonly List<NetworkConnection> Connections = new List<NetworkConnection>();
        internal static readonly Dictionary<short, NetworkMessageDelegate> Handlers = new Dictionary<short, NetworkMessageDelegate>();
        internal static readonly Dictionary<NetworkInstanceId, NetworkIdentity> Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        private static uint _nextNetId = 1;
        private static int _nextConnectionId = 1;
        private static bool _listening;
        private static Socket _listener;

        public static bool active { get; private set; }
        public static bool localClientActive { get; private set; }
        public static bool dontListen { get; set; }
        public static ReadOnlyCollection<NetworkConnection> connections => Connections.AsReadOnly();

        /// <summary>Starts the server; unless dontListen is set, it also listens on 127.0.0.1 at the port (false when the port is taken).</summary>
        public static bool Listen(int serverPort)
        {
            active = true;
            _listening = true;
            NetworkPump.Ensure();
            if (dontListen || _listener != null) return true;
            try
            {
                _listener = TcpLink.Listen(serverPort);
            }
            catch (SocketException e)
            {
                Debug.LogError("Server could not listen on port " + serverPort + ": " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Any id is accepted and an earlier handler for it is replaced silently; Unity refuses the
        /// engine's internal ids (31 and below) with an error.
        /// </summary>
        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => Handlers[msgType] = handler;

        /// <summary>Whether a remote client may connect now.</summary>
        internal static bool Listening => active && _listening && !dontListen;

        /// <summary>Pairs a new server-side connection with the client's and raises Connect on the server.</summary>
        internal static void Accept(NetworkConnection client, bool local)
        {
            var conn = new NetworkConnection(local ? 0 : _nextConnectionId++, Handlers)
            {
                hostId = local ? -1 : 0,
                Peer = client,
                isConnected = true
            };
            client.Peer = conn;
            client.isConnected = true;
            if (local) localClientActive = true;
            Connections.Add(conn);
            conn.Invoke(MsgType.Connect, null);
        }

        /// <summary>A client of another program has connected: Connect is raised on the server.</summary>
        private static void Accept(TcpLink link)
        {
            var conn = new NetworkConnection(_nextConnectionId++, Handlers) { hostId = 0, Link = link, isConnected = true };
            Connections.Add(conn);
            conn.Invoke(MsgType.Connect, null);
        }

        internal static void Update()
        {
            for (TcpLink link; _listener != null && Listening && (link = TcpLink.Accept(_listener)) != null;) Accept(link);
            foreach (NetworkConnection conn in Connections.ToArray())
                if (!conn.Receive(Dispatch)) Closed(conn);
            foreach (NetworkIdentity identity in Objects.Values.ToArray())
                if (identity != null) identity.SendDirtyVars();
        }

        internal static void ReceiveNow(NetworkConnection conn)
        {
            if (Connections.Contains(conn) && !conn.Receive(Dispatch)) Closed(conn);
        }

        private static void Dispatch(NetworkConnection conn, short msgType, NetworkReader reader)
        {
            if (msgType == MsgType.Command) NetworkIdentity.Invoke(reader, Objects, conn);
            else if (!conn.Invoke(msgType, reader) && msgType == MsgType.Ready) SetClientReady(conn);
        }

        /// <summary>A server-side connection has closed: Disconnect runs on the server and the connection leaves the list.</summary>
        internal static void Closed(NetworkConnection conn)
        {
            if (!Connections.Contains(conn)) return;
            Connections.Remove(conn);
            if (conn.connectionId == 0) localClientActive = false;
            conn.Invoke(MsgType.Disconnect, null);
            foreach (NetworkIdentity identity in Objects.Values) identity.RemoveObserver(conn);
        }

        public static void SetClientReady(NetworkConnection conn)
        {
            conn.isReady = true;
            foreach (NetworkIdentity identity in Objects.Values.ToArray())
                if (identity != null && identity.CheckObserver(conn)) identity.AddObserver(conn);
        }

        public static void SetClientNotReady(NetworkConnection conn)
        {
            if (!conn.isReady) return;
            conn.isReady = false;
            foreach (NetworkIdentity identity in Objects.Values) identity.RemoveObserver(conn);
            conn.Send(MsgType.NotReady, new NetworkSystem.EmptyMessage());
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity.");
                return false;
            }
            // A player object handed to another connection (a returning player's) is no longer the old one's.
            NetworkConnection previous = identity.ConnectionToClient;
            if (previous != null && previous != conn)
            {
                previous.playerControllers.RemoveAll(controller => controller.gameObject == player);
                previous.clientOwnedObjects?.Remove(identity.netId);
            }
            identity.SetOwner(conn, playerControllerId);
            // The controller is appended rather than stored at index playerControllerId, and an id
            // already in use is not refused; Unity's server pads the list to that index and
            // returns false with an error when the id is taken.
            conn.playerControllers.Add(new PlayerController(player));
            if (identity.netId.IsEmpty()) Spawn(player);
            else if (identity.observers.Contains(conn)) identity.SendOwner(conn);
            conn.AddOwnedObject(identity.netId);
            return true;
        }

        public static void Spawn(GameObject obj)
        {
            if (!active)
            {
                Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                return;
            }
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj);
                return;
            }
            if (!identity.netId.IsEmpty() && Objects.ContainsKey(identity.netId)) return;
            var netId = new NetworkInstanceId(_nextNetId++);
            Objects[netId] = identity;
            identity.StartServer(netId);
        }

        public static void Destroy(GameObject obj)
        {
            NetworkIdentity identity = obj == null ? null : obj.GetComponent<NetworkIdentity>();
            if (identity != null && Objects.Remove(identity.netId)) identity.DestroyOnServer();
            // An object without a NetworkIdentity is still destroyed here; Unity logs an error and
            // leaves such an object in place.
            if (obj != null) Object.Destroy(obj);
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            return Objects.TryGetValue(netId, out NetworkIdentity identity) && identity != null ? identity.gameObject : null;
        }

        /// <summary>Spawns the scene's network objects that are not spawned yet, as the engine does when a server starts.</summary>
        internal static void SpawnObjects()
        {
            foreach (NetworkIdentity identity in Object.FindObjectsOfType<NetworkIdentity>())
                if (identity.netId.IsEmpty() && identity.AssetId == null) Spawn(identity.gameObject);
        }

        /// <summary>Disconnects every connection and forgets the spawned objects.</summary>
        public static void Shutdown()
        {
            NetworkConnection[] all = Connections.ToArray();
            Reset();
            foreach (NetworkConnection conn in all) conn.Disconnect();
        }

        public static void Reset()
        {
            _listener?.Close();
            _listener = null;
            foreach (NetworkConnection conn in Connections) conn.Link?.Close();
            Connections.Clear();
            Handlers.Clear();
            Objects.Clear();
            _nextConnectionId = 1;
            active = false;
            localClientActive = false;
            _listening = false;
            dontListen = false;
        }
    }
}
