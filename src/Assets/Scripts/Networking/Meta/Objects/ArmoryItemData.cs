using Assets.Scripts.Types;
using Newtonsoft.Json;

namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// An owned ability: its level, the copies collected and what the next level needs.
    /// </summary>
    public class ArmoryItemData
    {
        public AbilityType Id { get; set; }

        public int Level { get; set; }

        public int Amount { get; set; }

        public ItemUpgradeData UpgradeData { get; set; }

        public bool IsMaxLevel { get; set; }

        /// <summary>
        /// Enough copies are collected for the next level (never at the maximum level).
        /// </summary>
        [JsonIgnore]
        public bool HasEnoughItemsForUpgrade
        {
            get { return !IsMaxLevel && UpgradeData != null && Amount >= UpgradeData.Amount; }
        }
    }
}
