/*
 * Shows one equipped ability slot of a unit in the armory: its sprite, name, level, upgrade
 * progress and the "new" and "upgrade" markers. Setup must run first. It reads the slot's equipped
 * ability from the client meta state and loads its sprite, then enables Refresh. Refresh runs on
 * OnEnable and on the manager events subscribed in Start, re-reading the armory item data and the
 * slot's dynamic ability metadata before redrawing. The select, minimize, restore and switch calls
 * change a selection flag that hides both markers, then fire Animator triggers.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Armory {
    [RequireComponent(typeof(Animator))]
    public class ArmoryAbilityDisplay : MonoBehaviour {
        [SerializeField]
        private Image _abilityImage;
        [SerializeField]
        private TextMeshProUGUI _abilityName;
        [SerializeField]
        private TextMeshProUGUI _abilityLevel;
        [SerializeField]
        private TextMeshProUGUI _title;
        [SerializeField]
        private GameObject _newMarker;
        [SerializeField]
        private GameObject _upgradeMarker;
        [SerializeField]
        private GameObject _progressbarContent;
        [SerializeField]
        private Slider _progressbarSlider;
        [SerializeField]
        private TextMeshProUGUI _progressbarText;
        [SerializeField]
        private Image _progressbarImage;
        [SerializeField]
        private Image _progressbarBgImage;

        /// <summary>
        /// Keeps Refresh a no-op until Setup has passed all its checks. OnEnable can run before
        /// Setup, or after a Setup that returned early, when there is no valid ability to read.
        /// </summary>
        private bool _wasSetUp;
        /// <summary>
        /// Hashed once so SetTrigger does not rehash strings on each call. The names must match the
        /// trigger parameters in the Animator controller.
        /// </summary>
        private readonly int _minimizeAbilityDisplayTrigger = Animator.StringToHash("MinimizeAbilityDisplay");
        private readonly int _restoreAbilityDisplayTrigger = Animator.StringToHash("RestoreAbilityDisplay");
        private readonly int _selectedAbilityDisplayTrigger = Animator.StringToHash("SelectedAbilityDisplay");
        private readonly int _switchAbilityDisplayTrigger = Animator.StringToHash("SwitchAbilityDisplay");

        /// <summary>
        /// True while this slot is the selected display. RefreshNewState and RefreshUpgradeMarker
        /// show no marker while it is set.
        /// </summary>
        private bool isDisplaySelected;
        private byte _slot;
        private UnitType _unitType;
        private AbilityType _abilityType;
        private ArmoryItemData _armoryItemData;
        private DynamicAbilityMetadata[] _abilities;

        /// <summary>
        /// Holds the last SetVisibility choice so Setup can apply it before its checks, which may
        /// still deactivate the object.
        /// </summary>
        private bool _isVisible = true;

        private Animator _animator;
        private RectTransform _rectTransform;
        public RectTransform RectTransform {
            get {
                return _rectTransform;
            }
        }

        /// <summary>
        /// Raised with this display's slot index, so a listener can tell which slot asked to
        /// change.
        /// </summary>
        public event Action<byte> ChangeClicked;

        public void OnClickedChange() {
            ChangeClicked.SafeInvoke(_slot);
        }

        void OnEnable() {
            Refresh();
        }

        public void Setup(UnitType unitType, byte slot) {
            _unitType = unitType;
            _slot = slot;
            _animator = GetComponent<Animator>();
            _rectTransform = GetComponent<RectTransform>();

            // Applied first. Any early return below overrides it by deactivating the object.
            gameObject.SetActive(_isVisible);

            _title.text = slot == 0 ? "Primary" : "Secondary";
            UnitEquippedItems unitEquippedItem = PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(unitType);
            if (unitEquippedItem == null) {
                gameObject.SetActive(false);
                return;
            }
            _abilityType = unitEquippedItem[slot];
            // Only slots above 0 are hidden when empty. An empty primary slot goes on to the
            // sprite lookup.
            if (slot > 0 && _abilityType == AbilityType.Empty) {
                gameObject.SetActive(false);
                return;
            }
            Sprite abilityImage = SpriteManager.instance.GetAbilityImage(_abilityType);
            if (abilityImage == null) {
                Debug.LogError("Sprite couldn't be loaded");
                gameObject.SetActive(false);
                return;
            }
            _abilityImage.sprite = abilityImage;
            // Set only after every check passes, so a failed Setup leaves later Refresh calls
            // doing nothing.
            _wasSetUp = true;
            Refresh();
        }

        public void Refresh() {
            if (!_wasSetUp) {
                return;
            }
            _armoryItemData = PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(_abilityType);
            // Per-slot metadata that both marker loops iterate over.
            _abilities = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(_unitType, _slot);

            RefreshProgress();
            RefreshLevel();
            RefreshNewState();
            RefreshUpgradeMarker();
        }

        void RefreshProgress() {
            // Without item data or upgrade data, the progress bar and the level label are both
            // hidden.
            if (_armoryItemData == null || _armoryItemData.UpgradeData == null) {
                _progressbarContent.gameObject.SetActive(false);
                _abilityLevel.gameObject.SetActive(false);
                return;
            }
            _abilityLevel.gameObject.SetActive(true);
            _progressbarContent.gameObject.SetActive(true);

            // Fraction of the upgrade requirement scaled to the slider range. For example, Amount
            // 30 with UpgradeData.Amount 50 and maxValue 1 gives 0.6. An Amount of 60 gives 1.2,
            // which is above max.
            float percent = (float)_armoryItemData.Amount / _armoryItemData.UpgradeData.Amount * _progressbarSlider.maxValue;
            _progressbarText.text = !_armoryItemData.IsMaxLevel ? String.Format("{0}/{1}", _armoryItemData.Amount, _armoryItemData.UpgradeData.Amount) : "Max";
            // At max level the bar is drawn full whatever the amounts are, and the text reads
            // "Max".
            _progressbarSlider.value = !_armoryItemData.IsMaxLevel ? percent : _progressbarSlider.maxValue;
            // The upgrade colours appear once the collected amount reaches the requirement. For
            // example, 50/50 gives a percent equal to maxValue.
            SetProgressBarColor(percent >= _progressbarSlider.maxValue);
        }

        void SetProgressBarColor(bool canUpgrade) {
            if (canUpgrade) {
                _progressbarImage.color = ColorValuesUtil._progressBarUpgradeColor;
                _progressbarBgImage.color = ColorValuesUtil._progressBarBgUpgradeColor;
                return;
            }

            _progressbarImage.color = ColorValuesUtil._progressBarDefaultColor;
            _progressbarBgImage.color = ColorValuesUtil._progressBarBgDefaultColor;
        }

        void RefreshLevel() {
            _abilityName.text = DisplayNameManager.instance.GetAbilityName(_abilityType);
            // The name is always set. The level text is left unchanged when data is missing,
            // because RefreshProgress has already hidden that label.
            if (_armoryItemData == null) {
                return;
            }
            _abilityLevel.text = String.Format("Level {0}", _armoryItemData.Level);
        }

        void RefreshNewState() {
            bool showNewMarker = false;
            // The loop stops at the first ability in the slot's metadata that is flagged new.
            if (!isDisplaySelected) {
                for (var i = 0; i < _abilities.Length; i++) {
                    if (PlayerMetaStateClientManager.IsAbilityFlaggedAsNew(_abilities[i].Id)) {
                        showNewMarker = true;
                        break;
                    }
                }
            }
            _newMarker.SetActive(showNewMarker);
        }

        void RefreshUpgradeMarker() {
            bool showUpgradeMarker = false;
            // Also requires item data that is below max level. The loop then stops at the first
            // upgradeable ability.
            if (!isDisplaySelected && _armoryItemData != null && !_armoryItemData.IsMaxLevel) {
                for (var i = 0; i < _abilities.Length; i++) {
                    if (PlayerMetaStateClientManager.IsAbilityUpgradeable(_abilities[i].Id)) {
                        showUpgradeMarker = true;
                        break;
                    }
                }
            }
            _upgradeMarker.SetActive(showUpgradeMarker);
        }

        void Start() {
            // Subscribed in Start, so events can arrive before Setup. In that case the _wasSetUp
            // guard makes them harmless.
            PlayerMetaStateClientManager.NewAbilityModified += OnNewAbilityModified;
            PlayerMetaStateClientManager.ClientInstance.AbilityUpdated += OnAbilityUpdated;
        }

        void OnAbilityUpdated(ArmoryItemData amroryiItemData) {
            Refresh();
        }

        /// <summary>
        /// Both handlers ignore their arguments and refresh the whole display, whichever ability
        /// changed.
        /// </summary>
        void OnNewAbilityModified(AbilityType abilityType, bool wasAdded) {
            Refresh();
        }

        public void MinimizeDisplay() {
            isDisplaySelected = false;
            RefreshMarkers();
            _animator.SetTrigger(_minimizeAbilityDisplayTrigger);
        }

        public void RestoreDisplay() {
            isDisplaySelected = false;
            RefreshMarkers();
            _animator.SetTrigger(_restoreAbilityDisplayTrigger);
        }

        public void SelectDisplay() {
            isDisplaySelected = true;
            RefreshMarkers();
            _animator.SetTrigger(_selectedAbilityDisplayTrigger);
        }

        public void SwitchDisplay(bool isSelected) {
            // Toggles the stored selection state rather than setting it from the argument.
            isDisplaySelected = !isDisplaySelected;
            RefreshMarkers();
            _animator.SetTrigger(_switchAbilityDisplayTrigger);
        }

        /// <summary>
        /// Stored as well as applied, so a later Setup reapplies it.
        /// </summary>
        public void SetVisibility(bool isVisible) {
            _isVisible = isVisible;
            gameObject.SetActive(isVisible);
        }

        /// <summary>
        /// Only the markers depend on the selection flag, so progress and level are not redrawn
        /// here.
        /// </summary>
        void RefreshMarkers() {
            RefreshNewState();
            RefreshUpgradeMarker();
        }

        void OnDestroy() {
            // Drops every ChangeClicked subscriber along with the object.
            ChangeClicked = null;
            PlayerMetaStateClientManager.NewAbilityModified -= OnNewAbilityModified;
            // The static event is always unsubscribed. The instance event is unsubscribed only if
            // the client instance still exists at teardown.
            if (PlayerMetaStateClientManager.ClientInstance == null) {
                return;
            }
            PlayerMetaStateClientManager.ClientInstance.AbilityUpdated -= OnAbilityUpdated;
        }
    }
}
