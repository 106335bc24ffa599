using UnityEngine.Networking;

namespace Assets.Scripts.Networking.V2.Interfaces
{
    /// <summary>
    /// An object that writes itself into a network message and reads itself back in the same order.
    /// </summary>
    public interface ICobraNetworkSerializedObject
    {
        void Write(NetworkWriter writer);
        void Read(NetworkReader reader);
    }
}
