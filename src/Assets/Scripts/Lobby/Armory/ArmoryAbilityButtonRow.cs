/*
 * Fills a row with one ability button for each dynamic ability defined for a unit type in a given
 * slot, clearing the earlier buttons first.
 */
using System;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using Assets.Scripts.Units;

namespace Assets.Scripts.Lobby.Armory
{
    public class ArmoryAbilityButtonRow : BaseArmoryButtonRow<ArmoryAbilityButton, AbilityType>
    {
        public event Action<AbilityType> InfoButtonClicked;

        /// <summary>
        /// Returns false and leaves the row empty when the unit has no abilities for that slot, so
        /// the caller can skip the row.
        /// </summary>
        public bool Setup(UnitType unitType, byte slot)
        {
            ClearButtons();
            DynamicAbilityMetadata[] unitDynamicAbilityMetadatas = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(unitType, slot);

            if (unitDynamicAbilityMetadatas == null || unitDynamicAbilityMetadatas.Length == 0)
            {
                return false;
            }

            foreach (DynamicAbilityMetadata dynamicAbilityMetadata in unitDynamicAbilityMetadatas)
            {
                CreateButton(dynamicAbilityMetadata.Id);
            }

            return true;
        }

        private void OnDestroy()
        {
            InfoButtonClicked = null;
        }
    }
}
