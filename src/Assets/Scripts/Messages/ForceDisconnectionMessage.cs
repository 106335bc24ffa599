/*
 * Network message telling a peer why it is being disconnected. The reason is sent as the enum's
 * underlying integer.
 */
using Assets.Scripts.Types;
using UnityEngine.Networking;

namespace Assets.Scripts.Messages
{
    public class ForceDisconnectionMessage : MessageBase
    {
        public ForcedDisconnectionType forcedDisconnectionType;

        public ForceDisconnectionMessage()
        {
        }

        public ForceDisconnectionMessage(ForcedDisconnectionType forcedDisconnectionType)
        {
            this.forcedDisconnectionType = forcedDisconnectionType;
        }

        public override void Serialize(NetworkWriter writer)
        {
            // The enum crosses the wire as a 32-bit int, so both peers must share the same
            // ForcedDisconnectionType numbering.
            writer.Write((int)forcedDisconnectionType);
        }

        public override void Deserialize(NetworkReader reader)
        {
            forcedDisconnectionType = (ForcedDisconnectionType)reader.ReadInt32();
        }
    }
}
