using Assets.Scripts.Units;

namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// What reaching a new arena unlocks. Its members are properties, so the round-over network
    /// message carries none of them (they come from the meta server).
    /// </summary>
    public class ArenaUnlockData
    {
        public int NewArena { get; set; }

        public UnitType[] Roles { get; set; }

        public ArmoryItemData[] Items { get; set; }

        public UnitEquippedItems[] EquippedItems { get; set; }
    }
}
