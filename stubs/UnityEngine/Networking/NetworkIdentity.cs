// Stand-in for the engine's NetworkIdentity, written from this project's callers: the net id and the
// server/client/local-player/authority state of a networked object, its observers, and its side of
// spawning, SyncVar updates, sync lists, Rpcs, commands and destroying. On a host the server's object
// is also the local client's, as in the engine. A scene's objects are numbered in the order its loader
// built them, so that a client in another program finds its own copy of each.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        /// <summary>Set when the prefab is registered; clones carry it, so a client can make the same object.</summary>
        [SerializeField] internal string AssetId;
        /// <summary>Set when the scene that holds the object has loaded: the scene's build index and the object's place in the build.</summary>
        [NonSerialized] internal uint SceneId;
        [NonSerialized] private readonly int _built = ++_builtCount;
        private static int _builtCount;
        private static readonly Dictionary<uint, NetworkIdentity> SceneObjects = new Dictionary<uint, NetworkIdentity>();
        [NonSerialized] private readonly List<NetworkConnection> _observers = new List<NetworkConnection>();
        [NonSerialized] private bool _isServer;

        [NonSerialized] internal bool IsClient;
        [NonSerialized] internal bool IsLocalPlayer;
        [NonSerialized] internal bool HasAuthority;
        [NonSerialized] internal short PlayerControllerId = -1;
        [NonSerialized] internal NetworkConnection ConnectionToClient;
        [NonSerialized] internal NetworkConnection ConnectionToServer;

        [field: NonSerialized]
        public NetworkInstanceId netId { get; private set; }
        public bool isServer => _isServer && NetworkServer.active;
        public ReadOnlyCollection<NetworkConnection> observers => _observers.AsReadOnly();

        internal NetworkBehaviour[] Behaviours => GetComponents<NetworkBehaviour>();

        /// <summary>On a client, the behaviours the object had when it first spawned, kept as the engine keeps them: one that destroys
        /// itself there still reads its part of the server's updates (also after a scene object is spawned again).</summary>
        [field: NonSerialized]
        internal NetworkBehaviour[] SpawnedBehaviours { get; private set; }

        static NetworkIdentity()
        {
            SceneManager.sceneLoaded += (scene, mode) => NumberSceneObjects(scene);
        }

        private static void NumberSceneObjects(Scene scene)
        {
            uint place = 0;
            foreach (NetworkIdentity identity in scene.GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<NetworkIdentity>(true)).OrderBy(i => i._built))
            {
                identity.SceneId = (uint)(scene.buildIndex + 1) << 16 | ++place;
                SceneObjects[identity.SceneId] = identity;
            }
        }

        internal static NetworkIdentity FindSceneObject(uint sceneId) => SceneObjects.TryGetValue(sceneId, out NetworkIdentity identity) && identity != null ? identity : null;

        internal void SetOwner(NetworkConnection conn, short controllerId)
        {
            ConnectionToClient = conn;
            PlayerControllerId = controllerId;
        }

        internal void StartServer(NetworkInstanceId id)
        {
            netId = id;
            _isServer = true;
            HasAuthority = ConnectionToClient == null;
            foreach (NetworkBehaviour b in Behaviours)
            {
                _ = b.SyncLists; // binds them, so that later changes are sent
                b.OnStartServer();
            }
            var set = new HashSet<NetworkConnection>();
            bool custom = false;
            foreach (NetworkBehaviour b in Behaviours) custom |= b.OnRebuildObservers(set, true);
            if (!custom) set.UnionWith(NetworkServer.connections.Where(CheckObserver));
            foreach (NetworkConnection conn in set.Where(c => c.isReady)) AddObserver(conn);
        }

        internal bool CheckObserver(NetworkConnection conn) => Behaviours.All(b => b.OnCheckObserver(conn));

        /// <summary>Sends this object to a ready connection: the spawn message with its state, then ownership if it is that client's player.</summary>
        internal void AddObserver(NetworkConnection conn)
        {
            if (_observers.Contains(conn)) return;
            _observers.Add(conn);
            var writer = new NetworkWriter();
            writer.StartMessage(MsgType.ObjectSpawn);
            writer.Write(netId);
            writer.Write(AssetId ?? "");
            writer.WritePackedUInt32(SceneId);
            writer.Write(transform.position);
            writer.Write(transform.rotation);
            foreach (NetworkBehaviour b in Behaviours)
            {
                b.OnSerialize(writer, true);
                foreach (ISyncList list in b.SyncLists) list.WriteAll(writer);
            }
            writer.FinishMessage();
            conn.SendWriter(writer, Channels.DefaultReliable);
            if (conn == ConnectionToClient) SendOwner(conn);
        }

        /// <summary>Tells the owning client that this object is its player.</summary>
        internal void SendOwner(NetworkConnection conn)
        {
            var writer = new NetworkWriter();
            writer.StartMessage(MsgType.Owner);
            writer.Write(netId);
            writer.Write(PlayerControllerId);
            writer.FinishMessage();
            conn.SendWriter(writer, Channels.DefaultReliable);
        }

        internal void RemoveObserver(NetworkConnection conn) => _observers.Remove(conn);

        internal void SendToObservers(NetworkWriter writer, int channelId)
        {
            writer.FinishMessage();
            foreach (NetworkConnection conn in _observers.ToArray())
                if (conn.isReady) conn.SendWriter(writer, channelId);
        }

        /// <summary>Sends the state of behaviours whose SyncVars changed, once their send interval has passed.</summary>
        internal void SendDirtyVars()
        {
            NetworkBehaviour[] behaviours = Behaviours;
            if (!behaviours.Any(b => b.DirtyBits != 0 && Time.time - b.LastSendTime >= b.SendInterval)) return;
            var writer = new NetworkWriter();
            writer.StartMessage(MsgType.UpdateVars);
            writer.Write(netId);
            foreach (NetworkBehaviour b in behaviours)
            {
                b.OnSerialize(writer, false);
                b.DirtyBits = 0;
                b.LastSendTime = Time.time;
            }
            SendToObservers(writer, Channels.DefaultReliable);
        }

        /// <summary>A spawned object the server destroys as a plain object goes on the clients too, as in the engine.</summary>
        private void OnDestroy()
        {
            if (isServer) NetworkServer.Destroy(gameObject);
        }

        internal void DestroyOnServer()
        {
            var writer = new NetworkWriter();
            writer.StartMessage(MsgType.ObjectDestroy);
            writer.Write(netId);
            SendToObservers(writer, Channels.DefaultReliable);
            NetworkClient.Forget(this);
            foreach (NetworkBehaviour b in Behaviours) b.OnNetworkDestroy();
            _isServer = false;
        }

        /// <summary>Client side of a spawn: a shared (host or scene) object keeps the server's state, any other reads it. A behaviour's
        /// exception in OnStartClient is logged and the others still start.</summary>
        internal void StartClient(NetworkInstanceId id, NetworkReader reader)
        {
            netId = id;
            IsClient = true;
            SpawnedBehaviours = SpawnedBehaviours ?? Behaviours;
            if (!_isServer)
                foreach (NetworkBehaviour b in SpawnedBehaviours)
                {
                    b.OnDeserialize(reader, true);
                    foreach (ISyncList list in b.SyncLists) list.ReadAll(reader);
                }
            foreach (NetworkBehaviour b in Behaviours)
                try { b.OnStartClient(); }
                catch (Exception e) { Debug.LogException(e); }
        }

        internal void ReadVars(NetworkReader reader)
        {
            if (_isServer) return;
            foreach (NetworkBehaviour b in SpawnedBehaviours) b.OnDeserialize(reader, false);
        }

        internal void SetLocalPlayer(NetworkConnection conn, short controllerId)
        {
            IsLocalPlayer = true;
            HasAuthority = true;
            PlayerControllerId = controllerId;
            ConnectionToServer = conn;
            conn.playerControllers.Add(new PlayerController(gameObject));
            foreach (NetworkBehaviour b in Behaviours) b.OnStartLocalPlayer();
        }

        internal void DestroyOnClient(NetworkClient client)
        {
            client.Objects.Remove(netId);
            if (_isServer) return;
            foreach (NetworkBehaviour b in Behaviours) b.OnNetworkDestroy();
            Destroy(gameObject);
        }

        /// <summary>A stopped client's scene object: inactive, with no client state, until the server spawns it again.</summary>
        internal void ResetSceneObject()
        {
            gameObject.SetActive(false);
            netId = default;
            IsClient = IsLocalPlayer = HasAuthority = false;
            PlayerControllerId = -1;
            ConnectionToServer = null;
        }

        private static readonly Dictionary<int, KeyValuePair<Type, NetworkBehaviour.CmdDelegate>> Invokers = new Dictionary<int, KeyValuePair<Type, NetworkBehaviour.CmdDelegate>>();

        internal static void RegisterInvoker(Type invokeClass, int hash, NetworkBehaviour.CmdDelegate func)
        {
            Invokers[hash] = new KeyValuePair<Type, NetworkBehaviour.CmdDelegate>(invokeClass, func);
        }

        /// <summary>Reads an Rpc or command (hash, net id, arguments) and runs it on the object's behaviour of the registering class.</summary>
        internal static void Invoke(NetworkReader reader, Dictionary<NetworkInstanceId, NetworkIdentity> objects, NetworkConnection sender)
        {
            int hash = (int)reader.ReadPackedUInt32();
            NetworkInstanceId id = reader.ReadNetworkId();
            if (!objects.TryGetValue(id, out NetworkIdentity identity) || identity == null)
            {
                Debug.LogWarning("Did not find target for sync message for " + id);
                return;
            }
            if (sender != null && identity.ConnectionToClient != sender)
            {
                Debug.LogWarning("Command for object without authority [netId=" + id + "]");
                return;
            }
            if (!Invokers.TryGetValue(hash, out KeyValuePair<Type, NetworkBehaviour.CmdDelegate> invoker))
            {
                Debug.LogError("Found no receiver for incoming [" + hash + "] on " + identity.gameObject + ",  the server and client should have the same NetworkBehaviour instances [netId=" + id + "].");
                return;
            }
            NetworkBehaviour target = identity.Behaviours.FirstOrDefault(b => invoker.Key.IsInstanceOfType(b));
            if (target != null) invoker.Value(target, reader);
        }
    }
}
