// Stand-in for the engine's NetworkConnection, written from this project's callers. In one process a
// connection is one end of a pair, sending puts the written bytes in the other end's inbox; between
// programs it sends them over its TCP link (TcpLink), whose frames fill the inbox. The inboxes are read
// when the player loop steps (NetworkPump).
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkConnection
    {
        internal NetworkConnection Peer;
        /// <summary>The socket to the other program, when the other end is not in this process.</summary>
        internal TcpLink Link;
        /// <summary>Frames waiting to be read; a null frame means the other end disconnected.</summary>
        internal readonly Queue<byte[]> Inbox = new Queue<byte[]>();
        /// <summary>Shared with the server or client this connection belongs to, as in the engine.</summary>
        internal Dictionary<short, NetworkMessageDelegate> Handlers;

        public int hostId;
        public int connectionId;
        public bool isReady;
        public bool isConnected { get; internal set; }
        public List<PlayerController> playerControllers { get; } = new List<PlayerController>();
        public HashSet<NetworkInstanceId> clientOwnedObjects { get; private set; }

        internal NetworkConnection(int connectionId, Dictionary<short, NetworkMessageDelegate> handlers)
        {
            this.connectionId = connectionId;
            Handlers = handlers;
        }

        internal void AddOwnedObject(NetworkInstanceId id) => (clientOwnedObjects ??= new HashSet<NetworkInstanceId>()).Add(id);

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => Handlers[msgType] = handler;

        public void UnregisterHandler(short msgType) => Handlers.Remove(msgType);

        public bool Send(short msgType, MessageBase msg) => SendByChannel(msgType, msg, Channels.DefaultReliable);

        public bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            var writer = new NetworkWriter();
            writer.StartMessage(msgType);
            msg.Serialize(writer);
            writer.FinishMessage();
            return SendWriter(writer, channelId);
        }

        public bool SendWriter(NetworkWriter writer, int channelId)
        {
            if (!isConnected) return false;
            if (Link != null) Link.Send(writer.ToArray());
            else Peer.Inbox.Enqueue(writer.ToArray());
            // A host's own client reaches its server at once, as the engine's local connection to the server does.
            if (Link == null && hostId == -1 && connectionId != 0) NetworkServer.ReceiveNow(Peer);
            return true;
        }

        /// <summary>Closes both ends; the other end learns of it when it reads its inbox.</summary>
        public void Disconnect()
        {
            if (!isConnected)
            {
                Link?.Close();
                return;
            }
            isConnected = false;
            isReady = false;
            if (Link != null) Link.Close();
            else Peer.Inbox.Enqueue(null);
            NetworkServer.Closed(this);
        }

        /// <summary>Reads the inbox, handing each message to <paramref name="dispatch"/>; returns false when the other end disconnected.</summary>
        internal bool Receive(System.Action<NetworkConnection, short, NetworkReader> dispatch)
        {
            if (Link != null && isConnected && !Link.Read(Inbox)) Inbox.Enqueue(null);
            while (Inbox.Count > 0 && isConnected)
            {
                byte[] frame = Inbox.Dequeue();
                if (frame == null)
                {
                    isConnected = false;
                    isReady = false;
                    return false;
                }
                var reader = new NetworkReader(frame);
                reader.ReadUInt16();
                short msgType = reader.ReadInt16();
                dispatch(this, msgType, reader);
            }
            return true;
        }

        /// <summary>Calls the handler registered for the message id, as the engine's InvokeHandler does.</summary>
        internal bool Invoke(short msgType, NetworkReader reader)
        {
            if (!Handlers.TryGetValue(msgType, out NetworkMessageDelegate handler)) return false;
            handler(new NetworkMessage { msgType = msgType, conn = this, reader = reader });
            return true;
        }
    }

    public class PlayerController
    {
        public GameObject gameObject;

        internal PlayerController(GameObject go)
        {
            gameObject = go;
        }
    }

    /// <summary>Reads every connection's inbox and sends changed SyncVars once per frame, where the engine's network update runs:
    /// after the animators, before LateUpdate (PlayerLoop.RunFrame calls it).</summary>
    internal class NetworkPump : MonoBehaviour
    {
        private static NetworkPump _instance;

        internal static void Ensure()
        {
            if (_instance != null) return;
            var go = new GameObject("NetworkPump");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<NetworkPump>();
        }

        internal static void Pump()
        {
            if (_instance == null) return;
            try
            {
                NetworkServer.Update();
                NetworkClient.UpdateClients();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
