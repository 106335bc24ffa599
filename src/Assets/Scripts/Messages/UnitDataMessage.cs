/*
 * Network message with one unit's state, holding a 2D position, a rotation, a frame number, a
 * firing flag and health. Serialize and Deserialize walk the fields in one fixed order.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Messages
{
    public class UnitDataMessage : MessageBase
    {
        public Vector2 position;
        public float rotation;
        public int frame;
        public bool isFiring;
        public float health;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(position);
            writer.Write(rotation);
            // The frame is packed, so small counts take fewer bytes than a fixed int; health and
            // rotation stay full floats.
            writer.WritePackedUInt32((uint)frame);
            writer.Write(isFiring);
            writer.Write(health);
        }

        public override void Deserialize(NetworkReader reader)
        {
            position = reader.ReadVector2();
            rotation = reader.ReadSingle();
            frame = (int)reader.ReadPackedUInt32();
            isFiring = reader.ReadBoolean();
            health = reader.ReadSingle();
        }
    }
}
