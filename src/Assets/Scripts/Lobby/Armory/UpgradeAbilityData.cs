namespace Assets.Scripts.Lobby.Armory
{
    using Assets.Scripts.Types;

    using UnityEngine;

    /// <summary>
    /// Type for holding information for the ability upgrade. Passed to the UpgradeConfirmationPopup when open
    /// </summary>
    public class UpgradeAbilityData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpgradeAbilityData"/> class.
        /// Constructor for the UpgradeAbilityData
        /// </summary>
        /// <param name="upgradeCost">
        /// The upgrade cost.
        /// </param>
        /// <param name="abilityType">
        /// The ability type.
        /// </param>
        /// <param name="abilityLevel">
        /// The ability level.
        /// </param>
        /// <param name="upgradeProgressCurrent">
        /// The upgrade progress current.
        /// </param>
        /// <param name="upgradeProgressMax">
        /// The upgrade progress max.
        /// </param>
        /// <param name="abilityIcon">
        /// The ability icon.
        /// </param>
        public UpgradeAbilityData(int upgradeCost, AbilityType abilityType, int abilityLevel, int upgradeProgressCurrent, int upgradeProgressMax, Sprite abilityIcon)
        {
            // Values are only set here; the properties have private setters, so the data stays
            // fixed after construction.
            this.UpgradeCost = upgradeCost;
            this.AbilityType = abilityType;
            this.AbilityLevel = abilityLevel;
            this.UpgradeProgressCurrent = upgradeProgressCurrent;
            this.UpgradeProgressMax = upgradeProgressMax;
            this.AbilityIcon = abilityIcon;
        }
        
        /// <summary>
        /// Entities needed to upgrade the ability to the next ability level
        /// </summary>
        public int UpgradeCost { get; private set; }

        /// <summary>
        /// The level of the ability
        /// </summary>
        public int AbilityLevel { get; private set; }

        /// <summary>
        /// The current amount collected
        /// </summary>
        public int UpgradeProgressCurrent { get; private set; }

        /// <summary>
        /// Entites required for upgrade
        /// </summary>
        public int UpgradeProgressMax { get; private set; }

        /// <summary>
        /// The ability type to upgrade
        /// </summary>
        public AbilityType AbilityType { get; private set; }

        /// <summary>
        /// The icon of the ability
        /// </summary>
        public Sprite AbilityIcon { get; private set; }
    }
}
