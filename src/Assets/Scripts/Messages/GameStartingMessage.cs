/*
 * Network message announcing that a game is starting. It carries the unit type as a raw short,
 * plus a float time and an int server timestamp; the UnitType property casts the raw short back to
 * the enum on read.
 */
using Assets.Scripts.Units;
using UnityEngine.Networking;

namespace Assets.Scripts.Messages
{
    public class GameStartingMessage : MessageBase
    {
        public short RawUnitType;
        public float Time;
        public int ServerTimestamp;

        public UnitType UnitType {
            get { return (UnitType)RawUnitType; }
        }

        public GameStartingMessage(short rawUnitType, float time, int serverTimestamp)
        {
            RawUnitType = rawUnitType;
            Time = time;
            ServerTimestamp = serverTimestamp;
        }

        public GameStartingMessage()
        {
        }

        public override void Serialize(NetworkWriter writer)
        {
            // Widening a negative short such as -1 gives 4294967295; the short cast on read
            // truncates it back to -1.
            writer.WritePackedUInt32((uint)RawUnitType);
            writer.Write(Time);
            // Packed encoding uses fewer bytes for small timestamps, and the int cast on read
            // restores the signed value.
            writer.WritePackedUInt32((uint)ServerTimestamp);
        }

        public override void Deserialize(NetworkReader reader)
        {
            RawUnitType = (short)reader.ReadPackedUInt32();
            Time = reader.ReadSingle();
            ServerTimestamp = (int)reader.ReadPackedUInt32();
        }
    }
}
