using Assets.Scripts.Types;

namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// An item the player may find in chests but does not own yet, with its first upgrade data.
    /// </summary>
    public class UnlockedItemData
    {
        public AbilityType Id { get; set; }

        public ItemUpgradeData UpgradeData { get; set; }
    }
}
