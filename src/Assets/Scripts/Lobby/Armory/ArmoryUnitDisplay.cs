namespace Assets.Scripts.Lobby.Armory
{
    using System.Linq;

    using Assets.Scripts.Abilities;
    using Assets.Scripts.Managers;
    using Assets.Scripts.Networking.Meta.Data;
    using Assets.Scripts.Networking.Meta.Objects;
    using Assets.Scripts.Types;
    using Assets.Scripts.Units;

    using UnityEngine;

    /// <summary>
    /// Displays the units in 3D space to the left of the UI
    /// </summary>
    public class ArmoryUnitDisplay : MonoBehaviour
    {
        /// <summary>
        /// The display data.
        /// </summary>
        [SerializeField] private UnitDisplayData[] _displayData;

        /// <summary>
        /// The pivot transform.
        /// </summary>
        [SerializeField] private Transform _pivot;

        /// <summary>
        /// The displayed model.
        /// </summary>
        private BaseUnitModel _displayedModel;

        /// <summary>
        /// The displayed unit.
        /// </summary>
        private UnitType _displayedUnit;

        /// <summary>
        /// Display the model of the given unit type at this transform
        /// </summary>
        /// <param name="unitType">The unit type to instantiate</param>
        public void DisplayUnit(UnitType unitType)
        {
            // Only one model is shown at a time; the previous one is destroyed before the next is
            // built.
            if (this._displayedModel != null)
            {
                Destroy(this._displayedModel.gameObject);
            }

            // The pivot scale is reset, but position and rotation persist from the last unit when
            // this unit has no display data.
            this._pivot.localScale = Vector3.one;

            this._displayedModel = GameResourceManager.HighPolyUnitModelResourceManager.Instantiate(unitType);
            if (this._displayedModel == null)
            {
                // Falls back to the normal model when no high-poly one exists; a null result here
                // would throw on the next line.
                this._displayedModel = GameResourceManager.UnitModelResourceManager.Instantiate(unitType);
            }

            this._displayedModel.transform.SetParent(this._pivot);
            this._displayedModel.transform.localRotation = Quaternion.identity;
            this._displayedModel.transform.localPosition = Vector3.zero;

            var displayData = this._displayData.FirstOrDefault(data => data.UnitType == unitType);
            if (displayData == null)
            {
                // Without display data the model is shown but _displayedUnit and the abilities are
                // left unchanged from the previous unit.
                return;
            }

            this._pivot.localPosition = displayData.Position;
            this._pivot.localEulerAngles = displayData.Rotation;
            this._displayedModel.transform.localScale = displayData.Scale;

            this._displayedUnit = unitType;

            this.SetupAbilities();
        }

        /// <summary>
        /// The setup abilities.
        /// </summary>
        public void SetupAbilities()
        {
            var equippedItems = PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(this._displayedUnit);
            if (equippedItems == null)
            {
                return;
            }

            // Main is placed before Special; the byte casts use the enum values as array indices.
            this.SetAbility(equippedItems[(byte)(EquippedItemsIndex.Main)], true);
            this.SetAbility(equippedItems[(byte)(EquippedItemsIndex.Special)], false);
        }

        /// <summary>
        /// The preview abilities.
        /// </summary>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <param name="isMain">
        /// The is main.
        /// </param>
        public void PreviewAbilities(AbilityType type, bool isMain)
        {
            var equippedItems = PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(this._displayedUnit);
            if (equippedItems == null)
            {
                return;
            }

            // Only the slot being previewed takes the given ability; the other slot keeps the
            // equipped one.
            var previewMain = !isMain ? equippedItems[(byte)EquippedItemsIndex.Main] : type;
            this.SetAbility(previewMain, true);

            var previewSpecial = isMain ? equippedItems[(byte)EquippedItemsIndex.Special] : type;
            this.SetAbility(previewSpecial, false);
        }

        /// <summary>
        /// Sets the instantiated ability models
        /// </summary>
        /// <param name="abilityType">The ability type</param>
        /// <param name="isMain">If the ability should be set as main or secondary</param>
        private void SetAbility(AbilityType abilityType, bool isMain)
        {
            var abilityModel = GameResourceManager.HighPolyAbilityModelResourceManager.Instantiate(abilityType);
            // Uses the high-poly model when available and the normal model otherwise; with
            // neither, the slot is left unchanged.
            if (abilityModel == null)
            {
                abilityModel = GameResourceManager.AbilityModelResourceManager.Instantiate(abilityType);
            }

            if (abilityModel != null)
            {
                var modelType = isMain ? ContainerType.MainAbility : ContainerType.SpecialAbility;
                this._displayedModel.TryPlaceAbilityModelOnlyInContainer(abilityModel.transform, abilityModel.Type, (int)modelType);
            }
        }
    }
}
