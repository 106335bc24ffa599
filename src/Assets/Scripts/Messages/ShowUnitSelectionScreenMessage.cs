/*
 * Network message that opens the unit selection screen, with its duration, a server timestamp and
 * whether the selection is for monsters. Serialize and Deserialize must keep the same field order.
 */
using UnityEngine.Networking;

namespace Assets.Scripts.Messages
{
    public class ShowUnitSelectionScreenMessage : MessageBase
    {
        public float ScreenDuration;
        public int ServerTimestamp;

        public bool IsMonsterSelection;

        public ShowUnitSelectionScreenMessage() {}

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(ScreenDuration);
            // The timestamp is packed as a uint, and the int cast on read restores negative
            // values.
            writer.WritePackedUInt32((uint)ServerTimestamp);
            writer.Write(IsMonsterSelection);
        }

        public override void Deserialize(NetworkReader reader)
        {
            ScreenDuration = reader.ReadSingle();
            ServerTimestamp = (int)reader.ReadPackedUInt32();
            IsMonsterSelection = reader.ReadBoolean();
        }
    }
}
