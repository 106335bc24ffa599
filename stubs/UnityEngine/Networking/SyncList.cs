// Stand-in for the engine's SyncList<T> and SyncListStruct<T>, written from this project's callers: a
// list on a NetworkBehaviour whose additions on the server reach the clients' copies (and their
// Callback), and whose whole content travels with the object's spawn message.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    internal interface ISyncList
    {
        ISyncList Bind(NetworkBehaviour owner);
        void WriteAll(NetworkWriter writer);
        void ReadAll(NetworkReader reader);
        void ReadChange(NetworkReader reader);
    }

    public abstract class SyncList<T> : ISyncList
    {
        public delegate void SyncListChanged(Operation op, int itemIndex);

        /// <summary>
        /// This stub has only add and clear; the engine's SyncList also has insert, remove,
        /// remove-at, set and dirty operations, and the methods that send them.
        /// </summary>
        public enum Operation
        {
            OP_ADD,
            OP_CLEAR
        }

        private readonly List<T> _items = new List<T>();
        private NetworkBehaviour _owner;

        public SyncListChanged Callback;

        public int Count => _items.Count;

        public abstract void SerializeItem(NetworkWriter writer, T item);
        public abstract T DeserializeItem(NetworkReader reader);

        public T GetItem(int i) => _items[i];

        public void AddInternal(T item) => _items.Add(item);

        public void Add(T item)
        {
            _items.Add(item);
            Changed(Operation.OP_ADD, _items.Count - 1, writer => SerializeItem(writer, item));
        }

        public void Clear()
        {
            _items.Clear();
            Changed(Operation.OP_CLEAR, 0, writer => { });
        }

        /// <summary>On a spawned server object, sends the change to the observers; a host's own client hears it at once.</summary>
        private void Changed(Operation op, int index, System.Action<NetworkWriter> writeItem)
        {
            if (_owner == null || !_owner.isServer) return;
            var writer = new NetworkWriter();
            writer.StartMessage(MsgType.SyncList);
            writer.Write(_owner.netId);
            writer.Write((byte)System.Array.IndexOf(_owner.GetComponents<NetworkBehaviour>(), _owner));
            writer.Write((byte)System.Array.IndexOf(_owner.SyncLists, this));
            writer.Write((byte)op);
            writeItem(writer);
            _owner.GetComponent<NetworkIdentity>().SendToObservers(writer, Channels.DefaultReliable);
            if (_owner.isClient) Callback?.Invoke(op, index);
        }

        ISyncList ISyncList.Bind(NetworkBehaviour owner)
        {
            _owner = owner;
            return this;
        }

        void ISyncList.WriteAll(NetworkWriter writer)
        {
            writer.Write((ushort)_items.Count);
            foreach (T item in _items) SerializeItem(writer, item);
        }

        void ISyncList.ReadAll(NetworkReader reader)
        {
            _items.Clear();
            for (int i = reader.ReadUInt16(); i > 0; i--) _items.Add(DeserializeItem(reader));
        }

        void ISyncList.ReadChange(NetworkReader reader)
        {
            var op = (Operation)reader.ReadByte();
            if (op == Operation.OP_ADD) _items.Add(DeserializeItem(reader));
            else _items.Clear();
            Callback?.Invoke(op, op == Operation.OP_ADD ? _items.Count - 1 : 0);
        }
    }

    public abstract class SyncListStruct<T> : SyncList<T> where T : struct { }
}
