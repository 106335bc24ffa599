/*
 * Network message reporting a friend's in-session relationship and status. It serializes the id,
 * name, type and status in a fixed order that Deserialize reads back in the same order.
 */
using Assets.Scripts.Types;
using UnityEngine.Networking;

namespace Assets.Scripts.Messages
{
	public class FriendStatusChangedMessage : MessageBase
	{
		public int FriendId;
		public string FriendName;
		public InSessionFriendType Type;
		public InSessionFriendStatusType Status;

		public FriendStatusChangedMessage()
		{
		}

		public FriendStatusChangedMessage(int friendId, string friendName, InSessionFriendType type, InSessionFriendStatusType status)
		{
			FriendId = friendId;
			FriendName = friendName;
			Type = type;
			Status = status;
		}

		public override string ToString()
		{
			return $"PublicId: {FriendId}, FriendName: {FriendName}, Type: {Type}, Status: {Status}";
		}

		public override void Serialize(NetworkWriter writer)
		{
			// The id is sent as a packed uint; a negative id such as -1 becomes 4294967295,
			// costing the most bytes, and the int cast on read turns it back into -1.
			writer.WritePackedUInt32((uint)FriendId);
			writer.Write(FriendName);
			// Both enums travel as full 32-bit ints rather than packed values.
			writer.Write((int)Type);
			writer.Write((int)Status);
		}

		public override void Deserialize(NetworkReader reader)
		{
			FriendId = (int)reader.ReadPackedUInt32();
			FriendName = reader.ReadString();
			Type = (InSessionFriendType)reader.ReadInt32();
			Status = (InSessionFriendStatusType)reader.ReadInt32();
		}
	}
}
