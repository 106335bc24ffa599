// Stand-in for the engine's NetworkClient and ClientScene, written from this project's callers. A
// client connects to the server of this process (whatever address it names) once that server listens,
// or, when this process runs no server, over TCP to the address and port it names (another program);
// it makes the spawned objects from the registered prefabs, applies their SyncVars and sync lists,
// runs Rpcs, and learns which object is its local player. A host's client shares the server's objects.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        private static readonly List<NetworkClient> Clients = new List<NetworkClient>();
        internal readonly Dictionary<short, NetworkMessageDelegate> Handlers = new Dictionary<short, NetworkMessageDelegate>();
        internal readonly Dictionary<NetworkInstanceId, NetworkIdentity> Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        private readonly bool _local;
        private bool _connecting;
        private bool _announceConnect;

        public static bool active { get; private set; }
        public NetworkConnection connection { get; private set; }
        public bool isConnected => connection != null && connection.isConnected;

        public NetworkClient() : this(false) { }

        internal NetworkClient(bool local)
        {
            _local = local;
            active = true;
            Clients.Add(this);
        }

        /// <summary>A host's own client joins its server at once (its Connect is raised on the next frame); others wait until the
        /// server of this process listens, or, without one, until the socket to the server's program connects or is refused.</summary>
        public void Connect(string serverIp, int serverPort)
        {
            connection = new NetworkConnection(1, Handlers) { hostId = _local ? -1 : 0 };
            _connecting = !_local;
            if (_local) Accept();
            else if (!NetworkServer.active) connection.Link = TcpLink.Connect(serverIp, serverPort);
            NetworkPump.Ensure();
        }

        private void Accept()
        {
            NetworkServer.Accept(connection, _local);
            _announceConnect = true;
        }

        /// <summary>Closes the connection; the server hears of it, this client raises no Disconnect of its own.</summary>
        public void Disconnect()
        {
            _connecting = false;
            connection?.Disconnect();
        }

        internal void Shutdown()
        {
            Disconnect();
            Clients.Remove(this);
            active = Clients.Count > 0;
        }

        /// <summary>Shuts down every client of this process.</summary>
        public static void ShutdownAll()
        {
            foreach (NetworkClient client in Clients.ToArray()) client.Shutdown();
        }

        internal static void UpdateClients()
        {
            foreach (NetworkClient client in Clients.ToArray()) client.Update();
        }

        private void Update()
        {
            bool? linked = _connecting ? connection.Link?.Connected() : null;
            if (linked != null)
            {
                _connecting = false;
                connection.isConnected = linked.Value;
                _announceConnect = linked.Value;
                if (!linked.Value) connection.Invoke(MsgType.Disconnect, null);
            }
            else if (_connecting && connection.Link == null && NetworkServer.Listening)
            {
                _connecting = false;
                Accept();
            }
            if (_announceConnect)
            {
                _announceConnect = false;
                connection.Invoke(MsgType.Connect, null);
            }
            if (isConnected && !connection.Receive(Dispatch)) connection.Invoke(MsgType.Disconnect, null);
        }

        private void Dispatch(NetworkConnection conn, short msgType, NetworkReader reader)
        {
            switch (msgType)
            {
                case MsgType.ObjectSpawn:
                    Spawn(reader);
                    break;
                case MsgType.Owner:
                    Find(reader.ReadNetworkId())?.SetLocalPlayer(conn, reader.ReadInt16());
                    break;
                case MsgType.UpdateVars:
                    Find(reader.ReadNetworkId())?.ReadVars(reader);
                    break;
                case MsgType.Rpc:
                    NetworkIdentity.Invoke(reader, Objects, null);
                    break;
                case MsgType.ObjectDestroy:
                    Find(reader.ReadNetworkId())?.DestroyOnClient(this);
                    break;
                case MsgType.SyncList:
                    NetworkIdentity identity = Find(reader.ReadNetworkId());
                    if (identity == null || identity.isServer) return;
                    NetworkBehaviour behaviour = identity.SpawnedBehaviours[reader.ReadByte()];
                    behaviour.SyncLists[reader.ReadByte()].ReadChange(reader);
                    break;
                default:
                    if (!conn.Invoke(msgType, reader) && msgType != MsgType.NotReady)
                        Debug.LogError("Unknown message ID " + msgType + " connId:" + conn.connectionId);
                    break;
            }
        }

        internal NetworkIdentity Find(NetworkInstanceId netId) => Objects.TryGetValue(netId, out NetworkIdentity identity) && identity != null ? identity : null;

        /// <summary>A host's client takes the server's own object, any client a scene object its copy with the same scene id
        /// (in one process, the server's; a copy left inactive by a stopped client is activated again); others make it from the prefab.</summary>
        private void Spawn(NetworkReader reader)
        {
            NetworkInstanceId netId = reader.ReadNetworkId();
            string assetId = reader.ReadString();
            uint sceneId = reader.ReadPackedUInt32();
            Vector3 position = reader.ReadVector3();
            Quaternion rotation = reader.ReadQuaternion();
            GameObject go = _local ? NetworkServer.FindLocalObject(netId) : null;
            if (go == null && sceneId != 0) go = NetworkIdentity.FindSceneObject(sceneId)?.gameObject;
            if (go != null && sceneId != 0) go.SetActive(true);
            if (go == null && assetId == "") go = NetworkServer.FindLocalObject(netId);
            if (go == null)
            {
                if (!ClientScene.Prefabs.TryGetValue(assetId, out GameObject prefab))
                {
                    Debug.LogError("Failed to spawn server object, did you forget to add it to the NetworkManager? assetId=" + assetId + " netId=" + netId);
                    return;
                }
                go = Object.Instantiate(prefab, position, rotation);
            }
            NetworkIdentity identity = go.GetComponent<NetworkIdentity>();
            Objects[netId] = identity;
            identity.StartClient(netId, reader);
        }

        /// <summary>Drops a server object that clients share (host, scene objects) from their lists.</summary>
        internal static void Forget(NetworkIdentity identity)
        {
            foreach (NetworkClient client in Clients)
                if (client.Find(identity.netId) == identity) client.Objects.Remove(identity.netId);
        }

        /// <summary>The client whose objects ClientScene reports: the one that became ready, else the first.</summary>
        internal static NetworkClient Main => Clients.FirstOrDefault(c => c.connection != null && c.connection == ClientScene.readyConnection) ?? Clients.FirstOrDefault();

        internal static IEnumerable<NetworkClient> All => Clients;
    }

    public static class ClientScene
    {
        internal static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

        public static NetworkConnection readyConnection { get; private set; }

        public static bool Ready(NetworkConnection conn)
        {
            readyConnection = conn;
            return conn.Send(MsgType.Ready, new EmptyMessage());
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkClient.Main?.Find(netId)?.gameObject;

        /// <summary>Gives the prefab an asset id, its name, which every program gives it (its clones carry the id), so a client
        /// can make what the server spawns.</summary>
        internal static void RegisterPrefab(GameObject prefab)
        {
            NetworkIdentity identity = prefab.GetComponent<NetworkIdentity>();
            if (identity == null) return;
            identity.AssetId = prefab.name;
            Prefabs[identity.AssetId] = prefab;
        }

        public static void ClearSpawners() => Prefabs.Clear();

        /// <summary>Destroys the client objects made from prefabs; scene objects are deactivated and reset, for the next connect.</summary>
        public static void DestroyAllClientObjects()
        {
            foreach (NetworkClient client in NetworkClient.All)
            {
                foreach (NetworkIdentity identity in client.Objects.Values.Where(i => i != null && !i.isServer))
                    if (identity.SceneId != 0) identity.ResetSceneObject();
                    else Object.Destroy(identity.gameObject);
                client.Objects.Clear();
            }
        }
    }
}
