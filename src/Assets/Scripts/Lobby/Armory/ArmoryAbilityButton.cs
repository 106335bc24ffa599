/*
 * Drives one ability tile in the armory, from player item data to its visuals: lock state, level,
 * progress toward the next upgrade, attribute rows and an upgrade button. InternalSetup reads the
 * item data, draws it through DisplayAbility and RefreshProgressbar, and subscribes to
 * AbilityUpdated, which redraws the tile when matching data arrives. Clicking the tile enables the
 * component, and Update then watches for a press outside the tile and its upgrade button to
 * deselect it. An upgrade goes through a confirmation popup and a server request, and a successful
 * reply refreshes the player data, raises the analytics event and calls Setup again.
 */
using System;
using System.Linq;
using Assets.Scripts.Analytics.Events.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using MideRel.ServerComms.GameServerComms;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Armory
{
    public class ArmoryAbilityButton : BaseArmoryButton<AbilityType>
    {
        /// <summary>
        /// Tile height used while the upgrade button is visible; HideUpgradeButton restores the
        /// height captured in Awake.
        /// </summary>
        private const int UPGRADE_RECT_HIEGHT = 364;
        private const int UPGRADE_BACKGROUND_RECT_HIEGHT = 318;
        /// <summary>
        /// Scale factor applied by SetClicked to the clicked tile, so it is drawn 5% larger.
        /// </summary>
        private const float SELECTED_SIZE = 1.05f;

        /// <summary>
        /// Static, so all tiles share one subscriber list, and InternalCleanup on any tile clears
        /// it for every tile.
        /// </summary>
        public static event Action<ArmoryAbilitySuccessfulUpgradeData> ArmoryAbilitySuccessfulUpgrade;
        [SerializeField]
        [Tooltip("The component that displays the ability's level")]
        private TextMeshProUGUI _levelText;
        [Tooltip("The upgrade button")]
        [SerializeField]
        private Button _upgradeButton;
        [SerializeField]
        [Tooltip("The upgrade button")]
        private TextMeshProUGUI _upgradeButtonTitleText;
        [Tooltip("The upgrade button")]
        [SerializeField]
        private Image _upgradeButtonCoinImage;
        [Tooltip("The new marker that indicates that the ability is new")]
        [SerializeField]
        private GameObject _newMarker;
        [Tooltip("The upgrade marker that indicates that the ability can be upgraded")]
        [SerializeField]
        private GameObject _upgradeMarker;
        [Tooltip("The upgrade progress bar slider component")]
        [SerializeField]
        private Slider _upgradeProgressbarSlider;
        [Tooltip("The upgrade progress bar text component")]
        [SerializeField]
        private TextMeshProUGUI _upgradeProgressbarText;
        [Tooltip("The upgrade button cost text component")]
        [SerializeField]
        private TextMeshProUGUI _upgradeCoinPriceText;
        [SerializeField]
        [Tooltip("The upgrade progress bar image component")]
        private Image _progressbarImage;
        [Tooltip("The upgrade progress bar back ground image component")]
        [SerializeField]
        private Image _progressbarBgImage;
        [Tooltip("The icon background image component")]
        [SerializeField]
        private Image _iconContainerImage;
        [Tooltip("The icon background image component")]
        [SerializeField]
        private Image _abilityIconImage;
        [Tooltip("The lock image component")]
        [SerializeField]
        private Image _lockImage;
        [Tooltip("The lock image component")]
        [SerializeField]
        private TextMeshProUGUI _lockText;
        /// <summary>
        /// Pooled attribute rows; SetAttributes activates only as many as the ability defines.
        /// </summary>
        [Tooltip("Armory ability attributes")]
        [SerializeField]
        private ArmoryAbilityAttribute[] _armoryAbilityAttributesPlaceHolder;

        private ArmoryItemData _armoryItemData;
        private ClientConfiguration _config;
        private AbilityType _abilityType;
        /// <summary>
        /// Heights captured in Awake before any resizing, so hiding the upgrade button can return
        /// the tile to its layout size.
        /// </summary>
        private float _rectHeightDefault;
        private float _rectBackgroundHieghtDefault;

        private readonly Vector3 _selectedScale = new Vector3(SELECTED_SIZE, SELECTED_SIZE, 0);
        private readonly Vector3 _unselectedScale = new Vector3(1, 1, 0);
        private int _numberOfAttributes;
        private bool _isLocked;
        private RectTransform _abilityRect;
        private RectTransform _backgroundRect;
        private RectTransform _upgradeButtonRect;
        /// <summary>
        /// Snapshot of the pre-upgrade values, built when the upgrade is clicked and later handed
        /// to the upgraded screen.
        /// </summary>
        private UpgradeAbilityData _upgradeAbilityData;
        private ArmoryAbilityAttributesSetter _armoryAbilityAttributesSetter;

        public RectTransform UpgradeButtonRectTransform
        {
            get
            {
                return _upgradeButtonRect;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            _upgradeButtonRect = _upgradeButton.GetComponent<RectTransform>();
            _config = new ConfigurationManager(ConfigurationSettings.Instance.Data).GetConfiguration<ClientConfiguration>();

            // This has to run before any Setup, because HideUpgradeButton writes these saved
            // heights back; without it they would stay 0 and collapse the tile.
            SaveDefaultRectHeights();
        }

        private void SaveDefaultRectHeights()
        {
            _abilityRect = transform as RectTransform;
            _backgroundRect = BackgroundImage.transform as RectTransform;

            if (_abilityRect != null)
            {
                _rectHeightDefault = _abilityRect.sizeDelta.y;
            }

            if (_backgroundRect != null)
            {
                _rectBackgroundHieghtDefault = _backgroundRect.sizeDelta.y;
            }
        }

        public bool HasItem
        {
            get
            {
                // An entry with level 0 counts as not owned, the same as having no entry.
                return _armoryItemData != null && _armoryItemData.Level > 0;
            }
        }

        private bool IsDebugMode
        {
            get
            {
                return _config.DebugArmory;
            }
        }

        protected override void InternalCleanup()
        {
            base.InternalCleanup();
            // Assigning null removes every subscriber to the static event, not just this tile's.
            ArmoryAbilitySuccessfulUpgrade = null;
            PlayerMetaStateClientManager.ClientInstance.AbilityUpdated -= OnAbilityUpdated;
        }


        protected override void OnDestroyInternal()
        {

        }

        public override void OnClicked()
        {
            TurnOffNewMarker();
            SetSelectedMode(true);

            // SetSelectedMode(true) has just set enabled, so the result of this check depends on
            // that call.
            if (!enabled)
            {
                return;
            }

            // Debug mode and the armory screen both let unowned abilities be selected; otherwise
            // only owned ones pass the click to the base.
            if (IsDebugMode || HasItem || ArmoryUiManager.instance.IsInArmory)
            {
                base.OnClicked();
            }
        }



        protected override string GetName()
        {
            return DisplayNameManager.instance.GetAbilityName(_abilityType);
        }

        private void TurnOffNewMarker()
        {
            // The marker is hidden only when the manager reports that it removed the new flag for
            // this ability.
            if (PlayerMetaStateClientManager.RemoveNewAbility(Type))
            {
                _newMarker.SetActive(false);
            }
        }

        /// <summary>
        /// Runs only while the component is enabled, which SetSelectedMode uses as the selected
        /// flag.
        /// </summary>
        private void Update()
        {

            // GetMouseButton reports the button being held, so this check repeats every frame
            // during a press, not just on the press itself.
            if (!Input.GetMouseButton(0))
            {
                return;
            }

            // A press inside the tile or its upgrade button keeps the selection, because the
            // button can sit outside the tile's own rect.
            if (RectTransformUtility.RectangleContainsScreenPoint(
                    gameObject.GetComponent<RectTransform>(),
                    Input.mousePosition)
                || RectTransformUtility.RectangleContainsScreenPoint(_upgradeButton.GetComponent<RectTransform>(),
                    Input.mousePosition))
            {
                return;
            }

            SetSelectedMode(false);
        }

        protected override void InternalSetup(AbilityType id)
        {
            _armoryItemData = PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(id);
            _abilityType = id;
            DisplayAbility();
            RefreshProgressbar();
            // Keeps the tile in sync with later server updates; OnAbilityUpdated ignores events
            // for other abilities.
            PlayerMetaStateClientManager.ClientInstance.AbilityUpdated += OnAbilityUpdated;
        }

        private void DisplayAbility()
        {
            SetLockedUnlockedColors();
            SetLockedUnlockedActiveState();
            var icon = SpriteManager.instance.GetAbilityImage(Type);

            SetData(Type, icon);
            SetUpgradeButton();
            SetSelectedMode(false);
            SetLevelText();
            SetIconSprite();
            _newMarker.SetActive(PlayerMetaStateClientManager.IsAbilityFlaggedAsNew(Type));
            _upgradeMarker.SetActive(PlayerMetaStateClientManager.IsAbilityUpgradeable(Type));
            SetAttributes(Type);
        }

        private void SetIconSprite()
        {
            Sprite buttonImage = SpriteManager.instance.GetAbilityButtonImage(Type);

            // Leaves the existing sprite in place when no button image is registered for this
            // ability.
            if (buttonImage == null)
            {
                return;
            }

            _abilityIconImage.sprite = buttonImage;
        }

        private void SetLevelText()
        {
            if (_armoryItemData == null)
            {
                _levelText.text = string.Empty;

                return;
            }

            // For example, level 3 shows "Level 3"; level 0 is still written here, though
            // SetLockedUnlockedActiveState hides the text when HasItem is false.
            _levelText.text = string.Format("Level {0}", _armoryItemData.Level);
        }



        private void SetLockedUnlockedColors()
        {
            Color imageColor = HasItem ? ColorValuesUtil._defaultColor : ColorValuesUtil._LockedColor;

            Image.color = imageColor;
            BackgroundImage.color = imageColor;
            _iconContainerImage.color = imageColor;
        }

        private void SetLockedUnlockedActiveState()
        {
            _levelText.gameObject.SetActive(HasItem);
            _progressbarBgImage.gameObject.SetActive(HasItem);
            _progressbarImage.gameObject.SetActive(HasItem);

            // Despite the variable name, this checks the UnlockedItems list: an ability that is
            // not owned but is listed there gets no lock icon.
            var hasLockedItemwithClassOfAbility =
                MetaServerWrapper.LoginResponse.UnlockedItems.FirstOrDefault(data => data.Id == _abilityType) != null;

            _isLocked = !HasItem && !hasLockedItemwithClassOfAbility;
            _lockImage.gameObject.SetActive(_isLocked);
            _lockText.gameObject.SetActive(_isLocked);

            // Attribute rows are hidden for every unowned ability, locked or not.
            if (_isLocked || !HasItem)
            {
                TurnOffAttributes();
            }

            if (!_isLocked)
            {
                return;
            }

            int classRequired;
            // TryGetValue leaves classRequired at 0 when the ability is missing from LockedItems,
            // which shows "Class 0".
            MetaServerWrapper.LoginResponse.LockedItems.TryGetValue(_abilityType, out classRequired);
            // For example, a requirement of 7 shows "Class 7", while 11 or higher shows "Coming
            // Soon".
            _lockText.text = classRequired < 11 ? string.Format("Class {0}", classRequired) : "Coming Soon";
        }






        private void TurnOffAttributes()
        {
            for (int i = 0; i < _armoryAbilityAttributesPlaceHolder.Length; i++)
            {
                _armoryAbilityAttributesPlaceHolder[i].gameObject.SetActive(false);
            }
        }

        private void SetUpgradeButton()
        {
            // The button appears only for an owned ability whose next level is defined and whose
            // item count meets the requirement; cash is checked separately in ShowUpgradeButton.
            var showUpgradeButton = HasItem && _armoryItemData != null && _armoryItemData.UpgradeData != null &&
                                    _armoryItemData.HasEnoughItemsForUpgrade;

            if (showUpgradeButton)
            {
                ShowUpgradeButton();
            }
            else
            {
                HideUpgradeButton();
            }
        }

        private void ShowUpgradeButton()
        {
            if (_armoryItemData.UpgradeData == null)
            {
                return;
            }

            // The tile and its background grow to make room for the button below the progress bar.
            SetRectHieght(_abilityRect, UPGRADE_RECT_HIEGHT);
            SetRectHieght(_backgroundRect, UPGRADE_BACKGROUND_RECT_HIEGHT);
            // "N0" adds digit grouping and no decimals, so 12500 shows as "12,500" under an
            // English culture.
            _upgradeCoinPriceText.text = _armoryItemData.UpgradeData.Cash.ToString("N0");


            _upgradeButton.gameObject.SetActive(true);
            // The button stays visible but cannot be pressed when the cost is more than the player
            // has; for example, a cost of 500 against 400 cash greys out the title, price and
            // coin.
            var showActiveButton = _armoryItemData.UpgradeData.Cash <= PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash;
            _upgradeButton.interactable = showActiveButton;
            _upgradeButtonTitleText.color = !showActiveButton ? ColorValuesUtil._inactiveButtonTextColor : ColorValuesUtil._defaultColor;
            _upgradeCoinPriceText.color = !showActiveButton ? ColorValuesUtil._inactiveButtonTextColor : ColorValuesUtil._defaultColor;
            _upgradeButtonCoinImage.color = !showActiveButton ? ColorValuesUtil._inactiveButtonTextColor : ColorValuesUtil._defaultColor;

        }

        private void HideUpgradeButton()
        {
            SetRectHieght(_abilityRect, _rectHeightDefault);
            SetRectHieght(_backgroundRect, _rectBackgroundHieghtDefault);
            _upgradeButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// A null rect is skipped, which happens when the tile or background transform is not a
        /// RectTransform.
        /// </summary>
        private static void SetRectHieght(RectTransform rect, float hieght)
        {
            if (rect == null)
            {
                return;
            }

            rect.sizeDelta = new Vector2(rect.sizeDelta.x, hieght);
        }

        private void RefreshProgressbar()
        {
            if (HasItem && _armoryItemData.UpgradeData != null)
            {
                // Scales the item count against the count the next level needs. For example, 15 of
                // 20 with a slider max of 1 gives 0.75 and the text "15/20".
                var upgradePercentageDecimal = (float) _armoryItemData.Amount/
                                               (float) _armoryItemData.UpgradeData.Amount;
                var upgradeAmt = upgradePercentageDecimal*_upgradeProgressbarSlider.maxValue;
                _upgradeProgressbarText.text = !_armoryItemData.IsMaxLevel
                    ? string.Format("{0}/{1}", _armoryItemData.Amount, _armoryItemData.UpgradeData.Amount)
                    : "Max";
                // At max level the bar is drawn full and reads "Max", whatever the counts are.
                _upgradeProgressbarSlider.value = !_armoryItemData.IsMaxLevel
                    ? upgradeAmt
                    : _upgradeProgressbarSlider.maxValue;
                // The bar switches to the upgrade colours once the count reaches the requirement,
                // for example 20 of 20.
                SetProgressBarColor(upgradeAmt >= _upgradeProgressbarSlider.maxValue);
            }
            else
            {
                SetProgressBarColor(false);
            }
            
            _upgradeProgressbarText.gameObject.SetActive(HasItem);
            _upgradeProgressbarSlider.gameObject.SetActive(HasItem);
        }

        private void SetProgressBarColor(bool canUpgrade)
        {
            if (canUpgrade)
            {
                _progressbarImage.color = ColorValuesUtil._progressBarUpgradeColor;
                _progressbarBgImage.color = ColorValuesUtil._progressBarBgUpgradeColor;
                return;
            }

            _progressbarImage.color = ColorValuesUtil._progressBarDefaultColor;
            _progressbarBgImage.color = ColorValuesUtil._progressBarBgDefaultColor;
        }

        private void OnAbilityUpdated(ArmoryItemData armoryItemData)
        {
            // AbilityUpdated is raised for every ability, and each tile reacts only to its own.
            if (Type != armoryItemData.Id)
            {
                return;
            }

            _armoryItemData = armoryItemData;
            DisplayAbility();
            RefreshProgressbar();
        }

        private void SetAttributes(AbilityType abilityType)
        {
            if (_isLocked || !HasItem)
            {
                return;
            }

            // A new setter is built on each redraw; SendAnalyticEvent later reads upgrade data
            // from the most recent one.
            _armoryAbilityAttributesSetter = new ArmoryAbilityAttributesSetter();
            _armoryAbilityAttributesSetter.Bind(abilityType, _armoryAbilityAttributesPlaceHolder, false, true);
            _numberOfAttributes = _armoryAbilityAttributesSetter.NumberOfAttributes;

            for (int i = 0; i < _armoryAbilityAttributesPlaceHolder.Length; i++)
            {
                // Rows beyond the ability's attribute count are deactivated, so with 3 attributes
                // and 5 rows, rows 3 and 4 are hidden.
                _armoryAbilityAttributesPlaceHolder[i].gameObject.SetActive(i < _numberOfAttributes);
            }
        }

        private void SetSelectedMode(bool isSelected)
        {
            enabled = isSelected;
        }

        public override void SetClicked(bool isClicked)
        {
            // Scale z is set to 0, which leaves flat UI drawing unchanged.
            gameObject.transform.localScale = !isClicked ? _unselectedScale : _selectedScale;
        }

        public void OnUpgradeClicked()
        {
            // The data is captured before the request, so the upgraded screen gets the level and
            // counts from before the upgrade.
            _upgradeAbilityData = new UpgradeAbilityData(_armoryItemData.UpgradeData.Cash, _abilityType,
                _armoryItemData.Level, _armoryItemData.Amount, _armoryItemData.UpgradeData.Amount,
                SpriteManager.instance.GetAbilityImage(_abilityType));

            UpgradeAbilityPopup.Instance.Show(_upgradeAbilityData,
                () =>
                {
                    // The server request is sent only once the player confirms in the popup.
                    MetaServerWrapper.UpgradeItem(_abilityType, UpgradeItemCallback);
                });
        }

        private void UpgradeItemCallback(Response<UpgradeItemResponse> response)
        {
            // A failed transport ends the flow silently; only a delivered reply is examined
            // further.
            if (!response.IsOk)
            {
                return;
            }

            var data = response.ResponseData;

            // A delivered reply can still report a rejected upgrade, carried in its own status
            // code.
            if (!data.IsOk)
            {
                HandleFailedUpgrade(data);
                return;
            }

            var inArmoury = ArmoryUiManager.instance.IsInArmory;

            // Outside the armory, an existing local player is also asked to refresh its in-game
            // data.
            if (!inArmoury && PlayerControllerClient.Me != null)
            {
                PlayerControllerClient.Me.OwningProxy.UpdatePlayerData();
            }

            PlayerMetaStateClientManager.ClientInstance.UpdatePlayerData(response.ResponseData.PlayerData);
            SendAnalyticEvent(response);
            Debug.LogFormat("Upgraded: {0} to Level: {1}!", response.ResponseData.Id,
                response.ResponseData.CurrentLevel);
            ArmoryUiManager.instance.ShowUpgradedScreen(_upgradeAbilityData);
            // Setup reads this ability's item data again and redraws the tile at its new level.
            Setup(_abilityType);
        }

        private void SendAnalyticEvent(Response<UpgradeItemResponse> response)
        {
            var data =
                new ArmoryAbilitySuccessfulUpgradeData(_armoryItemData.UpgradeData, response.ResponseData,
                    _armoryAbilityAttributesSetter.GetAbilityAttributeUpgradeDatas());
            ArmoryAbilitySuccessfulUpgrade.SafeInvoke(data, true);
        }

        private static void HandleFailedUpgrade(UpgradeItemResponse data)
        {
            if (data.StatusCode == StatusCodeType.InsufficientAmountForLevelUp ||
                data.StatusCode == StatusCodeType.InsufficientCashForLevelUp)
            {
                Debug.Log("You too poor :(");
            }
        }
    }
}
