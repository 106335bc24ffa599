/*
 * Serializes ability metadata entries for a synced list: the type as a plain int and the level as
 * a packed unsigned int.
 */
using Assets.Scripts.Abilities;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking.SyncLists
{
    public class AbilityMetaDataSyncList : SyncListStruct<AbilityMetaData>
    {
        public override void SerializeItem(NetworkWriter writer, AbilityMetaData item)
        {
            writer.Write((int)item.Type);
            writer.WritePackedUInt32((uint) item.Level);
        }

        public override AbilityMetaData DeserializeItem(NetworkReader reader)
        {
            // Fields are read back in the same order SerializeItem writes them.
            return new AbilityMetaData
            {
                Type = (Types.AbilityType) reader.ReadInt32(),
                Level = (int) reader.ReadPackedUInt32()
            };
        }
    }
}
