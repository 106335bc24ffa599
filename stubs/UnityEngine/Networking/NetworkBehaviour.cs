// Stand-in for the engine's NetworkBehaviour, written from this project's callers: the object's network
// state, the start/destroy/observer virtuals, SyncVar dirty bits and (de)serialization, and the entry
// points the generated code calls (SetSyncVar, RegisterRpcDelegate, SendRPCInternal, ...).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Networking
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

        [NonSerialized] private NetworkIdentity _identity;
        [NonSerialized] internal float LastSendTime;
        [NonSerialized] internal uint DirtyBits;
        [NonSerialized] private ISyncList[] _syncLists;

        private NetworkIdentity Identity => _identity != null ? _identity : _identity = GetComponent<NetworkIdentity>();

        public bool isServer => Identity != null && Identity.isServer;
        public bool isClient => Identity != null && Identity.IsClient;
        public bool isLocalPlayer => Identity != null && Identity.IsLocalPlayer;
        public bool hasAuthority => Identity != null && Identity.HasAuthority;
        public NetworkInstanceId netId => Identity == null ? default : Identity.netId;
        public NetworkConnection connectionToClient => Identity?.ConnectionToClient;
        public NetworkConnection connectionToServer => Identity?.ConnectionToServer;

        protected uint syncVarDirtyBits => DirtyBits;

        [field: NonSerialized]
        protected bool syncVarHookGuard { get; set; }

        /// <summary>The sync list fields of this behaviour, bound to it the first time they are asked for.</summary>
        internal ISyncList[] SyncLists => _syncLists ??= Hierarchy()
            .SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Select(f => f.GetValue(this) as ISyncList).Where(l => l != null).Select(l => l.Bind(this)).ToArray();

        private IEnumerable<Type> Hierarchy()
        {
            for (Type t = GetType(); t != typeof(NetworkBehaviour); t = t.BaseType) yield return t;
        }

        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (EqualityComparer<T>.Default.Equals(value, fieldValue)) return;
            DirtyBits |= dirtyBit;
            fieldValue = value;
        }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            if (!initialState) writer.WritePackedUInt32(0);
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (!initialState) reader.ReadPackedUInt32();
        }

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnNetworkDestroy() { }
        public virtual bool OnCheckObserver(NetworkConnection conn) => true;
        public virtual bool OnRebuildObservers(HashSet<NetworkConnection> observers, bool initialize) => false;
        public virtual void OnSetLocalVisibility(bool vis) { }

        private NetworkSettingsAttribute Settings => (NetworkSettingsAttribute)GetType().GetCustomAttributes(typeof(NetworkSettingsAttribute), true).FirstOrDefault();

        public virtual int GetNetworkChannel() => Settings?.channel ?? Channels.DefaultReliable;

        internal float SendInterval => Settings?.sendInterval ?? 0.1f;

        protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => NetworkIdentity.RegisterInvoker(invokeClass, cmdHash, func);

        protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => NetworkIdentity.RegisterInvoker(invokeClass, cmdHash, func);

        /// <summary>Sends a written Rpc to every ready observer of this object (the host's own client included).</summary>
        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer)
            {
                Debug.LogWarning("ClientRpc call on un-spawned object");
                return;
            }
            Identity.SendToObservers(writer, channelId);
        }

        /// <summary>
        /// Unity's version first warns and returns when the object is not spawned on a server; here
        /// the Rpc goes to conn with no such check.
        /// </summary>
        protected void SendTargetRPCInternal(NetworkConnection conn, NetworkWriter writer, int channelId, string rpcName)
        {
            writer.FinishMessage();
            conn.SendWriter(writer, channelId);
        }

        /// <summary>
        /// Unity's version also logs an error and returns when there is no ready client connection;
        /// here ClientScene.readyConnection is used as it is.
        /// </summary>
        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
        {
            if (!isLocalPlayer && !hasAuthority)
            {
                Debug.LogWarning("Trying to send command for object without authority.");
                return;
            }
            writer.FinishMessage();
            ClientScene.readyConnection.SendWriter(writer, channelId);
        }
    }
}
