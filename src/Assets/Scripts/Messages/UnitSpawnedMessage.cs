/*
 * Network message naming a spawned unit by packed id, with a flag marking reconnection.
 */
using UnityEngine.Networking;

namespace Assets.Scripts.Messages
{
	public class UnitSpawnedMessage : MessageBase
	{
		public uint id;
		public bool isReconnection;

		public UnitSpawnedMessage()
		{
		}

		/// <summary>
		/// This constructor leaves isReconnection false, so a reconnection flag has to be set on
		/// the field afterwards.
		/// </summary>
		public UnitSpawnedMessage(uint id)
		{
			this.id = id;
		}

		public override void Serialize(NetworkWriter writer)
		{
			writer.WritePackedUInt32(id);
			writer.Write(isReconnection);
		}

		public override void Deserialize(NetworkReader reader)
		{
			id = reader.ReadPackedUInt32();
			isReconnection = reader.ReadBoolean();
		}
	}
}
