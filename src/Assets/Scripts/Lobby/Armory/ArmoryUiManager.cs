/*
 * Drives the armory and unit-selection screen, showing a unit list, the chosen unit and its two
 * ability slots. It opens when the top bar switches to the armory or monstery screen, or when a
 * unit-selection message arrives; both paths set the mode flags and then rebuild through
 * InitArmory. Picking a unit in the unit button row updates the displayed unit and both ability
 * displays. Clicking an ability display opens the ability button row for that slot, and picking an
 * ability there either equips it or only previews it. The displayed unit, the selected slot and
 * the armory, monster and ability-row flags are shared by all handlers, and listeners learn of
 * changes through the public events.
 */
using System;
using Analytics.Events.Objects;
using Assets.Scripts.Managers;
using Assets.Scripts.Messages;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.Utils;
using UnityEngine;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using Assets.Scripts.Units;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Toggle = UnityEngine.UI.Toggle;

namespace Assets.Scripts.Lobby.Armory
{
    /// <summary>
    /// Setup runs in InternalInit and teardown in InternalOnDestroy, both overrides of the
    /// singleton base.
    /// </summary>
    public class ArmoryUiManager : MonoSingleton<ArmoryUiManager>
    {
        #region Serialized fields

        [SerializeField]
        private GameObject _armoryContainer;

        [SerializeField]
        private ArmoryUnitButtonRow _armoryUnitButtonRow;

        [SerializeField]
        private ArmoryUnitDisplay _armoryUnitDisplay;

        [SerializeField]
        private RectTransform _primaryAbilityPlaceholder;

        [SerializeField]
        private RectTransform _secondaryAbilityPlaceholder;

        [SerializeField]
        private ArmoryAbilityDisplay _abilityDisplayPrefab;

        [SerializeField]
        private ArmoryAbilityButtonRow _armoryAbilityButtonRow;

        [SerializeField]
        private Button _selectButton;

        [SerializeField]
        private EventSystem _localEventSystem;

        [SerializeField]
        private Toggle _monsterOverrideToggle;

        [SerializeField]
        private Camera _armoryCamera;

        [SerializeField]
        private Animator _uiAnimator;

        [SerializeField]
        private ArmoryUnitInfo _armoryUnitInfo;

        [SerializeField]
        private Image _backgroundImage;

        [SerializeField]
        private Transform _stage;

        [SerializeField]
        private RectTransform _unitDisplay;

        [SerializeField]
        private RectTransform _sideTabRect;

        [SerializeField]
        private UpgradedScreen _upgradedScreen;

        #endregion

        #region Public  properties

        /// <summary>
        /// Null means no unit is shown; it is cleared on entering the armory and whenever the list
        /// switches between army and monster units.
        /// </summary>
        public UnitType? CurrentDisplayedUnitType => _currentDisplayedUnitType;
        public RectTransform SideTabRectTransform => _sideTabRect;
        public ArmoryAbilityDisplay MainAbilityDisplay => _mainAbilityDisplay;
        public ArmoryAbilityDisplay SecondaryAbilityDisplay => _secondAbilityDisplay;
        public ArmoryUnitButtonRow ArmoryUnitButtonRow => _armoryUnitButtonRow;
        public ArmoryAbilityButtonRow ArmoryAbilityButtonRow => _armoryAbilityButtonRow;
        public GameObject ArmoryContainer => _armoryContainer;
        /// <summary>
        /// Reads activeInHierarchy, so it is also false when a parent of the container is inactive.
        /// </summary>
        public bool IsVisible => _armoryContainer.activeInHierarchy;
        public bool IsAbilitySelection => _isAbilitySelection;
        public bool IsInArmory => _isInArmory;
        public bool IsMonsterSelection => _isMonsterSelection;

        #endregion

        #region Events

        /// <summary>
        /// Raised with true by every InitArmory call, and with false by Hide only when the
        /// container really goes from active to inactive.
        /// </summary>
        public event Action<bool> VisibilityChanged;
        /// <summary>
        /// Raised by SelectUnit with the equipped items read at the moment of selection.
        /// </summary>
        public event Action<UnitType, UnitEquippedItems> UnitSelected;
        /// <summary>
        /// Raised both when the displayed unit changes and when an ability is picked, so listeners
        /// get the equipped items again after each change.
        /// </summary>
        public event Action<UnitType, UnitEquippedItems> SelectedUnitTypeChanged;
        /// <summary>
        /// Raised on every ShowAbilityRow call, even when the row's state does not change.
        /// </summary>
        public event Action<bool> AbilityButtonRowShown;
        /// <summary>
        /// Raised with the newly selected slot when the open row moves from one ability display to
        /// the other.
        /// </summary>
        public event Action<byte> AbilityButtonRowDisplaySwitched;

        #endregion

        #region Private and protected properties

        /// <summary>
        /// The main slot is 1 in monster mode and 0 otherwise, so slot 1 is main for monsters but
        /// secondary for army units. This reads the mode flag, while GetSlotForAbility reads the
        /// unit type.
        /// </summary>
        private bool IsMainAbilitySelected => _isMonsterSelection
            ? _selectedAbilitySlot == 1
            : _selectedAbilitySlot == 0;

        #endregion

        #region Public fields

        /// <summary>
        /// Trigger names are hashed once per instance so ShowAbilityRow can pass integer ids to the
        /// Animator.
        /// </summary>
        public readonly int ShowAbilitSeclectionTrigger = Animator.StringToHash("ShowAbilitySelection");
        public readonly int HideAbilitSeclectionTrigger = Animator.StringToHash("HideAbilitySelection");
        /// <summary>
        /// SetBackground applies these scales and positions; the monster pair is used by both the
        /// monstery and monster selection screens.
        /// </summary>
        public readonly Vector3 ArmyStageScale = new Vector3(0.7f, 0.7f, 0.3f);
        public readonly Vector3 MonstaryStageScale = new Vector3(0.5f, 0.5f, 0.2f);
        public readonly Vector2 MonstryUnitDisplayPosition = new Vector2(-109.06f, -58.3f);
        public readonly Vector2 ArmoryUnitDisplayPosition = new Vector2(-154.47f, -9.4f);

        #endregion

        #region Private fields

        private UnitType? _currentDisplayedUnitType;
        /// <summary>
        /// Starts at 0 and is changed only by AbilityDisplayOnChangeClicked, taking the slot number
        /// the display reports.
        /// </summary>
        private byte _selectedAbilitySlot;
        /// <summary>
        /// True after ShowArmory and false after ShowUnitSelection; it blocks the select button and
        /// picks the background set.
        /// </summary>
        private bool _isInArmory;
        /// <summary>
        /// Tracks whether the ability row is in its shown animation state; ShowAbilityRow compares
        /// against it before updating it as its last step.
        /// </summary>
        private bool _isAbilitySelection;

        private ArmoryAbilityDisplay _mainAbilityDisplay;
        private ArmoryAbilityDisplay _secondAbilityDisplay;

        private bool _isMonsterSelection;

        #endregion        

        #region Init and de-init

        /// <summary>
        /// The container is hidden first so nothing shows until a screen change opens it. A local
        /// EventSystem is destroyed when another one is current, which leaves a single active
        /// EventSystem. The displays are created before the subscriptions because
        /// SubscribeToAbilityButtonsEvents dereferences them.
        /// </summary>
        protected override void InternalInit()
        {
            _armoryContainer.SetActive(false);

            if (_localEventSystem != null && _localEventSystem != EventSystem.current)
            {
                Destroy(_localEventSystem.gameObject);
            }

            InstantiateAbilityDisplay();

            SubscribeToButtowRowEvents();

            SubscribeToAbilityButtonsEvents();

            SubscribeToOtherEvents();

           
            // When the client meta state manager is not ready yet, the handler waits for its
            // Initialized event; otherwise it runs at once.
            if (PlayerMetaStateClientManager.ClientInstance == null)
            {
                PlayerMetaStateClientManager.Initialized += OnPlayerMetaStateClientManagerInitialized;
            }
            else
            {
                OnPlayerMetaStateClientManagerInitialized();
            }
        }

        /// <summary>
        /// Both displays come from one prefab; passing false to SetParent keeps their local layout,
        /// so each takes its position from its placeholder.
        /// </summary>
        private void InstantiateAbilityDisplay()
        {
            _mainAbilityDisplay = Instantiate(_abilityDisplayPrefab);
            _mainAbilityDisplay.transform.SetParent(_primaryAbilityPlaceholder, false);

            _secondAbilityDisplay = Instantiate(_abilityDisplayPrefab);
            _secondAbilityDisplay.transform.SetParent(_secondaryAbilityPlaceholder, false);
        }

        private void SubscribeToButtowRowEvents()
        {
            _armoryUnitButtonRow.SelectedTypeChanged += OnSelectedUnitTypeChanged;
            _armoryAbilityButtonRow.SelectedTypeChanged += OnSelectedAbilityTypeChanged;
        }

        private void SubscribeToAbilityButtonsEvents()
        {
            _mainAbilityDisplay.ChangeClicked += AbilityDisplayOnChangeClicked;
            _secondAbilityDisplay.ChangeClicked += AbilityDisplayOnChangeClicked;
        }

        private void SubscribeToOtherEvents()
        {
            // Requires the top bar singleton to exist when this init runs.
            MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeInMetaScreen;

            SceneManager.activeSceneChanged += SceneManagerOnActiveSceneChanged;
            // Loaded after the gameplay scene became active (a host started with -t), the armory
            // takes that scene's events at once.
            SceneManagerOnActiveSceneChanged(default(Scene), SceneManager.GetActiveScene());
        }

        /// <summary>
        /// Removes itself from Initialized after subscribing, so AbilityUpdated is hooked only once
        /// even when reached through the event.
        /// </summary>
        private void OnPlayerMetaStateClientManagerInitialized()
        {
            PlayerMetaStateClientManager.ClientInstance.AbilityUpdated += OnAbilityUpdated;
            PlayerMetaStateClientManager.Initialized -= OnPlayerMetaStateClientManagerInitialized;
        }

        /// <summary>
        /// Only active ability displays are refreshed, while the unit button row is always
        /// refreshed after any ability update.
        /// </summary>
        private void OnAbilityUpdated(ArmoryItemData armoryItemData)
        {
            if (_mainAbilityDisplay.isActiveAndEnabled)
            {
                _mainAbilityDisplay.Refresh();
            }

            if (_secondAbilityDisplay.isActiveAndEnabled)
            {
                _secondAbilityDisplay.Refresh();
            }
            _armoryUnitButtonRow.Refresh();
        }

        private void SubscribeToGameSceneEvents()
        {
            WelrenexNetworkManager.ClientDisconnectedFromServer += Hide;
            PlayerControllerClient.LocalUnitSpawned += OnLocalUnitSpawned;
        }

        private void UbsubscribeFromGameSceneEvents()
        {
            WelrenexNetworkManager.ClientDisconnectedFromServer -= Hide;
            PlayerControllerClient.LocalUnitSpawned -= OnLocalUnitSpawned;
        }

        /// <summary>
        /// Gameplay scene handlers are added on entering the gameplay scene and removed on any
        /// other scene. Removing a handler that was never added has no effect in C#, so the first
        /// non-gameplay change needs no check.
        /// </summary>
        private void SceneManagerOnActiveSceneChanged(Scene previousScene, Scene scene)
        {
            if (scene.buildIndex == (int) SceneIndex.Gameplay)
            {
                SubscribeToGameSceneEvents();
            }
            else
            {
                UbsubscribeFromGameSceneEvents();
            }
        }

        /// <summary>
        /// Returns early when the kind of list is unchanged, which keeps the displayed unit.
        /// Otherwise it clears the unit and rebuilds for the other list.
        /// </summary>
        private void MonstersArmyTabsOnUnitMetaTypeSelected(UnitMetaType unitMetaType)
        {
            var isMonsterSelection = unitMetaType == UnitMetaType.Monster;
            if (_isMonsterSelection == isMonsterSelection)
            {
                return;
            }

            _currentDisplayedUnitType = null;
            _isMonsterSelection = isMonsterSelection;

            InitArmory();
        }

        /// <summary>
        /// Armory and Monstery both count as the armory screen; every other screen hides the
        /// container.
        /// </summary>
        private void OnChangeInMetaScreen(MetaScreenType metaScreenType, TriggeredByData triggeredByData,
            ScreenNavigationData screenNavigationData)
        {
            var isOnArmoryScreen = metaScreenType == MetaScreenType.Armory || metaScreenType == MetaScreenType.Monstery;

            if (isOnArmoryScreen)
            {
                // ShowArmory runs only when the container is inactive; it resets monster mode to
                // false and rebuilds the army list.
                if (!_armoryContainer.gameObject.activeSelf)
                {
                    ShowArmory();
                }
                // Armory maps to value 0 and Monstery to 1, and the next call compares the result
                // with UnitMetaType.Monster. For example, opening Monstery while hidden first
                // builds the army list through ShowArmory; the monster check then differs, so the
                // list is cleared and rebuilt for monsters.
                var unitMetaType = (UnitMetaType) (metaScreenType == MetaScreenType.Armory ? 0 : 1);
                MonstersArmyTabsOnUnitMetaTypeSelected(unitMetaType);
            }
            else
            {
                Hide();
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Handles the select button and does nothing in the armory, where units are only browsed.
        /// </summary>
        public void OnSelectButtonClicked()
        {
            if (_currentDisplayedUnitType == null)
            {
                Debug.LogError("Confirm button clicked with no unit selected!");
                return;
            }

            if (_isInArmory)
            {
                return;
            }

            SelectUnit();
        }

        /// <summary>
        /// While the ability row is open, running the unit change handler with the same unit closes
        /// the row and then returns early because the unit is unchanged.
        /// </summary>
        public void OnOnSelectedUnitTypeChangedClicked()
        {
            if (_currentDisplayedUnitType == null)
            {
                Debug.LogError("Confirm button clicked with no unit selected!");
                return;
            }

            if (_isAbilitySelection)
            {
                OnSelectedUnitTypeChanged(_currentDisplayedUnitType.Value);
            }
        }

        /// <summary>
        /// With MonsterOverride configured, a missing local player controller stops the selection
        /// before UnitSelected is raised. The override is requested only when the toggle is on.
        /// </summary>
        private void SelectUnit()
        {
            if (_currentDisplayedUnitType == null)
            {
                Debug.LogError("Tried to select unit with null type selected");
                return;
            }

            if (StaticConfigurationManager.ClientConfiguration.MonsterOverride)
            {
                var playerController = PlayerControllerClient.Me;
                if (!playerController)
                {
                    Debug.LogError("No local player controller found!");
                    return;
                }

                if (_monsterOverrideToggle.isOn)
                {
                    playerController.UnitSelectionControllerClient.SetMonsterOverride();
                }
            }

            UnitSelected.SafeInvoke(_currentDisplayedUnitType.Value,
                PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(_currentDisplayedUnitType.Value));
        }

        /// <summary>
        /// The null checks and the inactive check end early, so VisibilityChanged(false) is raised
        /// only on a real hide. Hide is also hooked to the client disconnect event in the gameplay
        /// scene.
        /// </summary>
        public void Hide()
        {
            if (_armoryContainer == null)
            {
                Debug.LogError("_armoryContainer is null!");
                return;
            }

            if (_armoryContainer.gameObject == null)
            {
                Debug.LogError("_armoryContainer.gameObject is null!");
                return;
            }

            if (!_armoryContainer.gameObject.activeInHierarchy)
            {
                return;
            }

            _armoryContainer.gameObject.SetActive(false);

            VisibilityChanged.SafeInvoke(false);
        }

        /// <summary>
        /// Enters armory mode with the army list and no unit; the select button is hidden because
        /// choosing a unit here has no effect.
        /// </summary>
        public void ShowArmory()
        {
            _isInArmory = true;
            _isMonsterSelection = false;
            _currentDisplayedUnitType = null;
            _selectButton.gameObject.SetActive(false);

            InitArmory();
        }

        public void SetSelectButtonInteractability(bool isInteractable)
        {
            _selectButton.interactable = isInteractable;
        }

        public void SetAbilityDisplayButtonsVisibility(bool isVisible)
        {
            _mainAbilityDisplay.SetVisibility(isVisible);
            _secondAbilityDisplay.SetVisibility(isVisible);
        }

        /// <summary>
        /// Picks one of four backgrounds from the armory and monster flags, while stage scale and
        /// display position depend only on the monster flag.
        /// </summary>
        public void SetBackground()
        {
            if (_isInArmory)
            {
                if (_isMonsterSelection)
                {
                    _backgroundImage.sprite = LoadBackgroundUtil.LoadMonstryBackground();
                    _stage.localScale = MonstaryStageScale;
                    _unitDisplay.localPosition = MonstryUnitDisplayPosition;
                }
                else
                {
                    _backgroundImage.sprite = LoadBackgroundUtil.LoadArmoryBackground();
                    _stage.localScale = ArmyStageScale;
                    _unitDisplay.localPosition = ArmoryUnitDisplayPosition;
                }
            }
            else
            {
                if (_isMonsterSelection)
                {
                    _backgroundImage.sprite = LoadBackgroundUtil.LoadMonsterSelectionBackground();
                    _stage.localScale = MonstaryStageScale;
                    _unitDisplay.localPosition = MonstryUnitDisplayPosition;
                }
                else
                {
                    _backgroundImage.sprite = LoadBackgroundUtil.LoadArmySelectionBackground();
                    _stage.localScale = ArmyStageScale;
                    _unitDisplay.localPosition = ArmoryUnitDisplayPosition;
                }
            }
        }

        /// <summary>
        /// Keeps the displayed unit only when it fits the requested list. For example, a monster
        /// unit on screen during an army selection is cleared, so the unit row is set up with no
        /// unit.
        /// </summary>
        public void ShowUnitSelection(ShowUnitSelectionScreenMessage selectionScreenMessage)
        {
            if (_currentDisplayedUnitType != null &&
                (selectionScreenMessage.IsMonsterSelection &&
                 !_currentDisplayedUnitType.Value.IsUnitTypeMonster() ||
                 !selectionScreenMessage.IsMonsterSelection && !_currentDisplayedUnitType.Value.IsArmyUnitType()))
            {
                _currentDisplayedUnitType = null;
            }

            // Recently changed abilities are cleared on entering selection, while
            // OnSelectedAbilityTypeChanged marks them when an ability is equipped.
            PlayerMetaStateClientManager.ClearRecentlyChangedAbilities();

            _selectButton.gameObject.SetActive(true);

            _isInArmory = false;
            _isMonsterSelection = selectionScreenMessage.IsMonsterSelection;


            // The override toggle's visibility follows the MonsterOverride flag of a configuration
            // built here from the settings data.
            var config = new ConfigurationManager(ConfigurationSettings.Instance.Data).GetConfiguration<ClientConfiguration>();
            _monsterOverrideToggle.gameObject.SetActive(config.MonsterOverride);

            InitArmory();
        }

        #endregion

        #region Private and protected methods

        protected override void InternalOnDestroy()
        {
            ClearEventListeners();
        }

        /// <summary>
        /// Nulls this class's own events and removes its handlers from the rows, displays, scene
        /// manager and gameplay events. The top bar is checked first because its singleton may be
        /// gone during teardown.
        /// </summary>
        private void ClearEventListeners()
        {
            AbilityButtonRowShown = null;
            AbilityButtonRowDisplaySwitched = null;
            VisibilityChanged = null;
            UnitSelected = null;
            SelectedUnitTypeChanged = null;

            _armoryUnitButtonRow.SelectedTypeChanged -= OnSelectedUnitTypeChanged;
            _armoryAbilityButtonRow.SelectedTypeChanged -= OnSelectedAbilityTypeChanged;
            _mainAbilityDisplay.ChangeClicked -= AbilityDisplayOnChangeClicked;
            _secondAbilityDisplay.ChangeClicked -= AbilityDisplayOnChangeClicked;

            SceneManager.activeSceneChanged -= SceneManagerOnActiveSceneChanged;

            if (MonoSingleton<MetaTopBarUIManager>.instance != null)
            {
                MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeInMetaScreen;
            }

            UbsubscribeFromGameSceneEvents();
        }

        /// <summary>
        /// Every rebuild closes the ability row and raises VisibilityChanged(true), even when the
        /// container was already visible.
        /// </summary>
        private void InitArmory()
        {
            _armoryUnitButtonRow.Setup(_isMonsterSelection, _currentDisplayedUnitType);

            _armoryUnitDisplay.SetupAbilities();

            ShowAbilityRow(false);
            SetBackground();

            _armoryContainer.gameObject.SetActive(true);

            VisibilityChanged.SafeInvoke(true);
        }

        /// <summary>
        /// A spawning local unit closes the screen only in monster selection; army selection stays
        /// open.
        /// </summary>
        private void OnLocalUnitSpawned()
        {
            if (!_isMonsterSelection)
            {
                return;
            }

            Hide();
        }

        /// <summary>
        /// A click on the slot already open only refreshes the abilities and leaves the row as is.
        /// A click on the other slot switches the row to that slot. For example, with the row open
        /// on slot 0, clicking slot 1 gives shouldSwitch true, so the row is set up for slot 1 and
        /// the displays swap.
        /// </summary>
        private void AbilityDisplayOnChangeClicked(byte slot)
        {
            var shouldSwitchAbilityDisplay = slot != _selectedAbilitySlot;
            _selectedAbilitySlot = slot;

            _armoryUnitDisplay.SetupAbilities();
            if (_isAbilitySelection && !shouldSwitchAbilityDisplay)
            {
                return;
            }

            // When the row's Setup returns false, the row's state is left unchanged.
            if (!_armoryAbilityButtonRow.Setup(_currentDisplayedUnitType.Value, slot))
            {
                return;
            }

            ShowAbilityRow(true, shouldSwitchAbilityDisplay);
        }

        /// <summary>
        /// Both displays get the same main-selected flag, so each can decide its own look from it.
        /// </summary>
        private void SwitchSelectedAbilityDisplay()
        {
            _mainAbilityDisplay.SwitchDisplay(IsMainAbilitySelected);
            _secondAbilityDisplay.SwitchDisplay(IsMainAbilitySelected);
            AbilityButtonRowDisplaySwitched.SafeInvoke(_selectedAbilitySlot);
        }

        private void RestoreAbilityDisplay()
        {
            _mainAbilityDisplay.RestoreDisplay();
            _secondAbilityDisplay.RestoreDisplay();
        }

        /// <summary>
        /// The display for the selected slot is highlighted and the other is minimized.
        /// </summary>
        private void MinimizeAbilityDisplay()
        {
            if (IsMainAbilitySelected)
            {
                _secondAbilityDisplay.MinimizeDisplay();
                _mainAbilityDisplay.SelectDisplay();
            }
            else
            {
                _mainAbilityDisplay.MinimizeDisplay();
                _secondAbilityDisplay.SelectDisplay();
            }
        }

        /// <summary>
        /// An ability the player owns (level above 0), or any ability when DebugArmory is on, is
        /// equipped in the selected slot and marked as recently changed. Any other ability is only
        /// previewed on the unit, and nothing is equipped.
        /// </summary>
        private void OnSelectedAbilityTypeChanged(AbilityType selectedAbility)
        {
            if (_currentDisplayedUnitType == null)
            {
                Debug.LogError("_currentDisplayedUnitType is null");
                return;
            }

            var armoryItemDataById =
                PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(selectedAbility);
            var isActive = armoryItemDataById != null && armoryItemDataById.Level > 0;
            // The main slot is found from the unit type here. For a monster unit with slot 1
            // selected, GetSlotForAbility returns 1, so the main display is refreshed below.
            var isMainAbility = _selectedAbilitySlot == GetSlotForAbility(_currentDisplayedUnitType.Value, true);
            if (isActive || StaticConfigurationManager.ClientConfiguration.DebugArmory)
            {
                PlayerMetaStateClientManager.SetRecentlyChangedAbilityForUnit(_currentDisplayedUnitType.Value, true);
                PlayerMetaStateClientManager.ClientInstance.SetUnitEquippedItem(_currentDisplayedUnitType.Value,
                    selectedAbility,
                    _selectedAbilitySlot);
                _armoryUnitDisplay.SetupAbilities();
            }
            else
            {
                _armoryUnitDisplay.PreviewAbilities(selectedAbility, isMainAbility);
            }

            var armoryAbilityDisplay = !isMainAbility ? _secondAbilityDisplay : _mainAbilityDisplay;
            armoryAbilityDisplay.Setup(_currentDisplayedUnitType.Value, _selectedAbilitySlot);

            SelectedUnitTypeChanged.SafeInvoke(_currentDisplayedUnitType.Value,
                PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(_currentDisplayedUnitType.Value));
        }

        private void DisplayAbility()
        {
        }

        /// <summary>
        /// Monsters use slots 1 and 2 and army units use slots 0 and 1, with the main ability in
        /// the lower slot: a monster's main slot is 1 and an army unit's secondary slot is 1.
        /// </summary>
        private byte GetSlotForAbility(UnitType unitType, bool isMain)
        {
            return unitType.IsUnitTypeMonster() ? (byte) (isMain ? 1 : 2) : (byte) (isMain ? 0 : 1);
        }

        /// <summary>
        /// The ability row closes first, even when the same unit is chosen again. The displayed
        /// type is stored only after the info, model and both ability displays are set up for the
        /// new unit.
        /// </summary>
        private void OnSelectedUnitTypeChanged(UnitType unitType)
        {
            ShowAbilityRow(false);
            if (unitType == _currentDisplayedUnitType)
            {
                return;
            }

            _armoryUnitInfo.SetSelectedUnitInfo(unitType);
            _armoryUnitDisplay.DisplayUnit(unitType);

            _mainAbilityDisplay.Setup(unitType, GetSlotForAbility(unitType, true));
            _secondAbilityDisplay.Setup(unitType, GetSlotForAbility(unitType, false));

            _currentDisplayedUnitType = unitType;

            SelectedUnitTypeChanged.SafeInvoke(_currentDisplayedUnitType.Value,
                PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(_currentDisplayedUnitType.Value));
        }

        /// <summary>
        /// Animation triggers fire only when the row's state changes: opening it minimizes the
        /// unselected display, and closing it restores both displays. When the row stays open, the
        /// displays swap only if asked.
        /// </summary>
        private void ShowAbilityRow(bool isVisible, bool shouldSwitchAbilityDisplay = false)
        {
            if (isVisible != _isAbilitySelection)
            {
                if (isVisible)
                {
                    _uiAnimator.TrySetTrigger(ShowAbilitSeclectionTrigger);
                    MinimizeAbilityDisplay();
                }
                else
                {
                    _uiAnimator.TrySetTrigger(HideAbilitSeclectionTrigger);
                    RestoreAbilityDisplay();
                }
            }
            else if (_isAbilitySelection)
            {
                if (shouldSwitchAbilityDisplay)
                {
                    SwitchSelectedAbilityDisplay();
                }
            }

            AbilityButtonRowShown.SafeInvoke(isVisible);
            _isAbilitySelection = isVisible;
        }
        
        /// <summary>
        /// Passes the upgrade data straight to the upgraded screen.
        /// </summary>
        public void ShowUpgradedScreen(UpgradeAbilityData upgradeAbilityData)
        {
            _upgradedScreen.Show(upgradeAbilityData);
        }

        #endregion
    }
}
