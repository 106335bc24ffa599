/*
 * Network message carrying one float, written and read as a single 4-byte value. The empty
 * constructor lets the receiving side create an instance before Deserialize fills it.
 */
using UnityEngine.Networking;

namespace Assets.Scripts.Messages
{
    public class FloatMessage : MessageBase
    {
        public float Value;
        public FloatMessage()
        {
        }

        public FloatMessage(float value)
        {
            Value = value;
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Value);
        }

        public override void Deserialize(NetworkReader reader)
        {
            Value = reader.ReadSingle();
        }
    }
}
