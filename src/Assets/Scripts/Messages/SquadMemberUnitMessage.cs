/*
 * Network message describing one squad member's unit type and whether it is alive. The type is
 * sent as a 32-bit int, followed by a boolean.
 */
using Assets.Scripts.Units;
using UnityEngine.Networking;

namespace Assets.Scripts.Messages
{
    public class SquadMemberUnitMessage : MessageBase
    {
        public UnitType UnitType;
        public bool IsAlive;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write((int)UnitType);
            writer.Write(IsAlive);
        }

        public override void Deserialize(NetworkReader reader)
        {
            UnitType = (UnitType)reader.ReadInt32();
            IsAlive = reader.ReadBoolean();
        }
    }
}
