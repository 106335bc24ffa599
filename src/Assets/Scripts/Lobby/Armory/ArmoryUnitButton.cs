namespace Assets.Scripts.Lobby.Armory
{
    using System.Linq;

    using Assets.Scripts.Networking.Meta.Data;
    using Assets.Scripts.Types;
    using Assets.Scripts.Units;
    using MideRel.Extensions;

    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Buttons that controls the ui and the UnitType it contains
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ArmoryUnitButton : BaseArmoryButton<UnitType>
    {
        /// <summary>
        /// The Selected scale factor
        /// </summary>
        private const float SELECTED_SIZE = 1.2f;
         
        /// <summary>
        /// The new marker gameobject
        /// </summary>
        [Tooltip("The new marker gameobject")][SerializeField] private GameObject _newMarker;

        /// <summary>
        /// The upgrade marker gameobject
        /// </summary>
        [Tooltip("The upgrade marker gameobject")][SerializeField] private GameObject _upgradeMarker;

        /// <summary>
        /// The lock marker gameobject
        /// </summary>
        [SerializeField][Tooltip("The lock marker gameobject")] private GameObject _lockedMarker;

        /// <summary>
        /// The lock marker gameobject
        /// </summary>
        [Tooltip("The lock marker gameobject")][SerializeField]
        private TMPro.TextMeshProUGUI _lockedText;

        /// <summary>
        /// The layout element
        /// </summary>
        private LayoutElement _layoutElement;

        /// <summary>
        /// Selected unit button scale
        /// </summary>
        private readonly Vector3 _selectedScale = new Vector3(SELECTED_SIZE, SELECTED_SIZE, 0);
        /// <summary>
        /// The amount of unselected unit button scale
        /// </summary>
        private readonly Vector3 _unselectedScale = new Vector3(1f, 1f, 0);

        /// <summary>
        /// The min layout elment hight
        /// </summary>
        private float _minLayoutElmentHight;

        /// <summary>
        /// A value indicating whether the unit type is locked
        /// </summary>
        private bool _isLocked;

        /// <summary>
        /// A value indicating whether or not this instance was setup
        /// </summary>
        private bool _wasSetUp;

        /// <summary>
        /// The unit type
        /// </summary>
        private UnitType _unitType;

        /// <summary>
        /// The On destroy.
        /// </summary>
        protected override void OnDestroyInternal()
        {
            // Unsubscribes from the static events added in Awake; these events outlive the button,
            // so without this a destroyed button would still be called on later changes.
            PlayerMetaStateClientManager.NewAbilityModified -= OnNewAbilityModified;
            PlayerMetaStateClientManager.LockedUnitsChanged -= OnLockedUnitsChanged;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        protected override string GetName()
        {
            return MonoSingleton<DisplayNameManager>.instance.GetUnitName(this._unitType);
        }

        /// <summary>
        /// The internal setup.
        /// </summary>
        /// <param name="unitType">
        /// The unit type.
        /// </param>
        protected override void InternalSetup(UnitType unitType)
        {
            // Stored before the sprite lookup so GetName and RefreshLockStatus see the new type
            // even if setup stops early.
            this._unitType = unitType;

            var unitSprite = MonoSingleton<Managers.SpriteManager>.instance.GetUnitImage(unitType);

            // On a missing sprite setup stops before _wasSetUp is set, so Refresh stays a no-op
            // and the markers keep their last state.
            if (unitSprite == null)
            {
                Debug.LogError(string.Format("Could not load unit: {0} sprite from resources", unitType));
                return;
            }

            this.SetData(unitType, unitSprite);
            // Lock state must be known before Refresh, because the new and upgrade markers are
            // hidden for locked units.
            this.RefreshLockStatus();
            // Set just before Refresh so OnEnable and event callbacks that fire earlier do nothing
            // on a button that has no type yet.
            this._wasSetUp = true;
            this.Refresh();
        }

        /// <summary>
        /// The on enable.
        /// </summary>
        private void OnEnable()
        {
            // Re-reads the markers each time the button is shown again, since events may have
            // fired while it was pooled and inactive.
            this.Refresh();
        }

        /// <summary>
        /// Refreshes the lock status.
        /// </summary>
        private void RefreshLockStatus()
        {
            var lockedUnits = PlayerMetaStateClientManager.LockedUnits;

            // With no locked-unit data yet, _isLocked keeps its previous value rather than being
            // reset to false.
            if (lockedUnits != null)
            {
                this._isLocked = lockedUnits.ContainsKey(this._unitType);
            }
        }

        /// <summary>
        /// The awake.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // Subscribed in Awake rather than OnEnable, so pooled inactive buttons still receive
            // these events; Refresh guards them with _wasSetUp.
            PlayerMetaStateClientManager.NewAbilityModified += OnNewAbilityModified;
            PlayerMetaStateClientManager.LockedUnitsChanged += this.OnLockedUnitsChanged;
            this._layoutElement = GetComponent<LayoutElement>();
            // The prefab's minimum height is cached once so SetClicked can scale from it without
            // compounding on repeated selection.
            this._minLayoutElmentHight = this._layoutElement.minHeight;
        }

        /// <summary>
        /// The on locked units changed.
        /// </summary>
        private void OnLockedUnitsChanged()
        {
            this.RefreshLockStatus();
            this.Refresh();
        }

        /// <summary>
        /// The on new ability modified.
        /// </summary>
        /// <param name="abilityType">
        /// The ability type.
        /// </param>
        /// <param name="wasAdded">
        /// The was added.
        /// </param>
        private void OnNewAbilityModified(AbilityType abilityType, bool wasAdded)
        {
            this.Refresh();
        }
        
        /// <summary>
        /// Refresh the lock and new ability markers
        /// </summary>
        public void Refresh()
        {
            if (!this._wasSetUp)
            {
                return;
            }

            this.Setlocked();
            this.RefreshNewMarker();
            this.RefreshUpgradeMarker();
        }

        /// <summary>
        /// Refreshes the new marker.
        /// </summary>
        private void RefreshNewMarker()
        {
            // Both marker checks only show a marker when the unit is unlocked and at least one of
            // its dynamic abilities is flagged.
            var unitMetaDatas = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(this.Type);

            this._newMarker.SetActive(false);
            if (this._isLocked)
            {
                return;
            }

            foreach (var unitMetaData in unitMetaDatas)
            {
                if (PlayerMetaStateClientManager.IsAbilityFlaggedAsNew(unitMetaData.Id))
                {
                    this._newMarker.SetActive(true);
                    break;
                }
            }
        }

        /// <summary>
        /// Sets the clicked.
        /// </summary>
        /// <param name="isClicked">
        /// The is clicked.
        /// </param>
        public override void SetClicked(bool isClicked)
        {
            // The z scale is 0 for both states, which flattens the button on that axis.
            this.gameObject.transform.localScale = isClicked ? this._selectedScale : this._unselectedScale;
            // Layout ignores localScale, so the minimum height is raised by the same 1.2 factor to
            // keep the row spacing; e.g. a 100 minimum becomes 120 when selected.
            this._layoutElement.minHeight = isClicked ? this._minLayoutElmentHight * SELECTED_SIZE : this._minLayoutElmentHight;
        }

        /// <summary>
        /// The Refresh upgrade marker
        /// </summary>
        private void RefreshUpgradeMarker()
        {
            var unitDynamicAbilities = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(this.Type);

            this._upgradeMarker.SetActive(false);
            if (this._isLocked)
            {
                return;
            }

            for (var i = 0; i < unitDynamicAbilities.Length; i++)
            {
                if (PlayerMetaStateClientManager.IsAbilityUpgradeable(unitDynamicAbilities[i].Id))
                {
                    this._upgradeMarker.SetActive(true);
                    break;
                }
            }
        }

        /// <summary>
        /// The Set locked
        /// </summary>
        private void Setlocked()
        {
            if (MonoSingleton<ArmoryUiManager>.instance == null)
            {
                Debug.LogError("Null ref for armoryUiManager, ArmoryUnitButton");
                return;
            }

            var selfButton = this.GetComponent<Button>();

            // Outside the armory a locked unit cannot be picked unless the debug armory setting is
            // on; inside the armory every unit stays clickable so locked ones can still be
            // browsed.
            if (!MonoSingleton<ArmoryUiManager>.instance.IsInArmory)
            {
                selfButton.interactable = !this._isLocked || Managers.StaticConfigurationManager.ClientConfiguration.DebugArmory;
            }
            else
            {
                selfButton.interactable = true;
            }
            
            this.SetLockedColor();

            this._lockedMarker.SetActive(this._isLocked);

            this._lockedText.gameObject.SetActive(this._isLocked); 

            if (this._isLocked)
            {
                // Only reached when _isLocked is true, which RefreshLockStatus sets only when
                // LockedUnits holds this unit type.
                var classNumber = PlayerMetaStateClientManager.LockedUnits.GetValueOrNull(this._unitType);
                this._lockedText.text = string.Format("Class {0}", classNumber);
            }
        }

        /// <summary>
        /// The set locked color.
        /// </summary>
        private void SetLockedColor()
        {
            var imageColor = this._isLocked ? ColorValuesUtil._LockedColor : ColorValuesUtil._defaultColor;
            this.Image.color = imageColor;
            this.BackgroundImage.color = imageColor;
        }
    }
}
