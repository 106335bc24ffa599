using Assets.Abilities;

namespace Assets.Scripts.Analytics.Events.Data
{
    /// <summary>
    /// One attribute of an ability before and after an upgrade, as analytics reports it.
    /// </summary>
    public class ArmoryAbilityAttributeUpgradeData
    {
        public SimpleAttributeType Type { get; set; }

        public float CurrentValue { get; set; }

        public float CurrentUpgradeValue { get; set; }
    }
}
