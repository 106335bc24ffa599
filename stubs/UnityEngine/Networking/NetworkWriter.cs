// Stand-in for the engine's NetworkWriter and NetworkReader, written from this project's callers: the
// engine's byte encoding (little-endian numbers, strings as a ushort byte count and UTF-8, packed
// UInt32 in one to five bytes) so the game's own serialization and generated code run on real bytes.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        private readonly MemoryStream _stream = new MemoryStream();
        private readonly BinaryWriter _writer;

        public NetworkWriter()
        {
            _writer = new BinaryWriter(_stream);
        }

        public byte[] ToArray() => _stream.ToArray();

        /// <summary>Starts a message: a ushort length (filled in by FinishMessage), then the message type.</summary>
        public void StartMessage(short msgType)
        {
            _stream.SetLength(0);
            Write((ushort)0);
            Write(msgType);
        }

        public void FinishMessage()
        {
            long end = _stream.Position;
            _stream.Position = 0;
            Write((ushort)(end - 4));
            _stream.Position = end;
        }

        public void Write(byte value) => _writer.Write(value);
        public void Write(short value) => _writer.Write(value);
        public void Write(ushort value) => _writer.Write(value);
        public void Write(int value) => _writer.Write(value);
        public void Write(uint value) => _writer.Write(value);
        public void Write(float value) => _writer.Write(value);
        public void Write(bool value) => _writer.Write(value);

        public void Write(string value)
        {
            byte[] bytes = value == null ? new byte[0] : Encoding.UTF8.GetBytes(value);
            // Unlike the engine's writer, which throws for a string of 32768 or more UTF-8 bytes,
            // this stub has no length check before writing the ushort count.
            Write((ushort)bytes.Length);
            _writer.Write(bytes);
        }

        public void Write(Vector2 value)
        {
            Write(value.x);
            Write(value.y);
        }

        public void Write(Vector3 value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
        }

        public void Write(Quaternion value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
            Write(value.w);
        }

        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);

        /// <summary>Values up to 240 take one byte, up to 2287 two, up to 67823 three, up to 2^24-1 four, the rest five.</summary>
        public void WritePackedUInt32(uint value)
        {
            if (value <= 240)
            {
                Write((byte)value);
            }
            else if (value <= 2287)
            {
                Write((byte)((value - 240) / 256 + 241));
                Write((byte)((value - 240) % 256));
            }
            else if (value <= 67823)
            {
                Write((byte)249);
                Write((byte)((value - 2288) / 256));
                Write((byte)((value - 2288) % 256));
            }
            else if (value <= 16777215)
            {
                Write((byte)250);
                for (int shift = 0; shift < 24; shift += 8) Write((byte)(value >> shift));
            }
            else
            {
                Write((byte)251);
                Write(value);
            }
        }
    }

    public class NetworkReader
    {
        private readonly BinaryReader _reader;

        public NetworkReader(byte[] buffer)
        {
            _reader = new BinaryReader(new MemoryStream(buffer));
        }

        public byte ReadByte() => _reader.ReadByte();
        public short ReadInt16() => _reader.ReadInt16();
        public ushort ReadUInt16() => _reader.ReadUInt16();
        public int ReadInt32() => _reader.ReadInt32();
        public float ReadSingle() => _reader.ReadSingle();
        public bool ReadBoolean() => _reader.ReadBoolean();
        /// <summary>
        /// If the buffer ends early, this stub returns a shorter string, because
        /// BinaryReader.ReadBytes returns only the bytes that are left; the engine's reader throws
        /// instead.
        /// </summary>
        public string ReadString() => Encoding.UTF8.GetString(_reader.ReadBytes(ReadUInt16()));
        public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var msg = new TMsg();
            msg.Deserialize(this);
            return msg;
        }

        public uint ReadPackedUInt32()
        {
            byte a0 = ReadByte();
            if (a0 < 241) return a0;
            byte a1 = ReadByte();
            if (a0 <= 248) return (uint)(240 + 256 * (a0 - 241) + a1);
            byte a2 = ReadByte();
            if (a0 == 249) return (uint)(2288 + 256 * a1 + a2);
            byte a3 = ReadByte();
            if (a0 == 250) return (uint)(a1 | a2 << 8 | a3 << 16);
            // This stub reads any first byte above 250 as a five-byte value, while the engine's
            // reader accepts only 251 here and throws for 252 to 255.
            return (uint)(a1 | a2 << 8 | a3 << 16 | ReadByte() << 24);
        }
    }
}
