/*
 * Holds one unit's position on the ground plane, its whole-degree yaw and its network id. Write
 * and Read use the fixed order id, x, y, yaw, and each must mirror the other. LerpUnclamped blends
 * two snapshots.
 */
using Assets.Scripts.Networking.V2.Interfaces;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Network.Remote
{
    public class RemotePlayerStateSnapshot : ICobraNetworkSerializedObject
    {
        public Vector2 Position;
        public NetworkInstanceId NetId;
        public short YRotation; // cast back to a mono float when using mono functions

        public void Write(NetworkWriter writer)
        {
            writer.Write(NetId);
            writer.Write(Position.x);
            writer.Write(Position.y);
            writer.Write(YRotation);
        }

        public void Read(NetworkReader reader)
        {
            NetId = reader.ReadNetworkId();
            Position.x = reader.ReadSingle();
            Position.y = reader.ReadSingle();
            YRotation = reader.ReadInt16();
        }

        /// <summary>
        /// Returns null if either end is null. Values outside 0..1 extrapolate the position.
        /// LerpAngle takes the short way round: 350 to 10 at 0.5 gives 360. The result's NetId is
        /// left at its default.
        /// </summary>
        public static RemotePlayerStateSnapshot LerpUnclamped(RemotePlayerStateSnapshot from, RemotePlayerStateSnapshot to,
            float value)
        {
            if (from == null || to == null)
            {
                return null;
            }

            var lerped = new RemotePlayerStateSnapshot();
            lerped.Position = Vector2.LerpUnclamped(from.Position, to.Position, value);
            lerped.YRotation = (short) Mathf.LerpAngle(from.YRotation, to.YRotation, value);

            return lerped;
        }
    }
}
