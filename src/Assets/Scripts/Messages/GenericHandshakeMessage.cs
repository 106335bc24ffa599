/*
 * Network message that pairs a networked handshake object's instance id with a boolean status and
 * the handshaker's runtime type name. Fields are written and read in the same order.
 */
using Assets.Scripts.Networking;
using UnityEngine.Networking;

namespace Assets.Scripts.Messages
{
    public class GenericHandshakeMessage : MessageBase
    {
        public NetworkInstanceId Id;

        public bool Status;

        public string HandshakerType;

        public GenericHandshakeMessage()
        {
        }

        public GenericHandshakeMessage(BaseNetworkedHandshake handshaker, bool status)
        {
            Id = handshaker.netId;
            Status = status;
            // Type.ToString gives the namespace-qualified name of the concrete subclass, so
            // renaming or moving that class changes the string receivers see.
            HandshakerType = handshaker.GetType().ToString();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Id);
            writer.Write(Status);
            writer.Write(HandshakerType);
        }

        public override void Deserialize(NetworkReader reader)
        {
            Id = reader.ReadNetworkId();
            Status = reader.ReadBoolean();
            HandshakerType = reader.ReadString();
        }
    }
}
