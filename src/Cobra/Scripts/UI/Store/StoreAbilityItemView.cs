/*
 * Renders one ability card in the store from a StoreAbilityItemModel: its name, picture, rarity
 * frame and rarity text color, army or monster background, price, and an upgrade progress bar.
 * ApplyModel and OnModelChanged both lead to UpdateData. UpdateData always paints the default card
 * first, then either layers the sold-out look on top or undoes it, so a card can move between
 * states when its model changes. The view's click handler asks the model to start a purchase from
 * the card's screen position.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Cobra.Scripts.UI.Store
{
    public class StoreAbilityItemView : BaseStoreItemView
    {
        [Tooltip("Image component displays ability")] [SerializeField]
        private Image _abilityImage;

        [Tooltip("Text contains ability name")] [SerializeField]
        private TextMeshProUGUI _abilityNameText;

        [Tooltip("Text contains ability rarity")] [SerializeField]
        private TextMeshProUGUI _abilityRarityText;

        [Tooltip("Currency logo")] [SerializeField]
        private Image _purchaseCurrencyTypeImage;

        [Tooltip("Slider displays ability update progress")] [SerializeField]
        private Slider _abilityProgressSlider;

        [Tooltip("Text displays ability update progress")] [SerializeField]
        private TextMeshProUGUI _abilityProgressText;

        [Tooltip("Color for common ability text")] [SerializeField]
        private Color _commonAbilityTextColor;

        [Tooltip("Color for epic ability text")] [SerializeField]
        private Color _epicAbilityTextColor;

        [Tooltip("Color for legendary ability text")] [SerializeField]
        private Color _legendaryAbilityTextColor;

        [Tooltip("Upgrade available icon")] [SerializeField]
        private Image _upgradeIconImage;

        [Tooltip("Image of slider's bar")] [SerializeField]
        private Image _progressBarImage;

        [Tooltip("Slider's background image")] [SerializeField]
        private Image _progressBarBgImage;

        /// <summary>
        /// Used for the bar and its background while current progress is below the maximum; at or
        /// above it, the colors come from ColorValuesUtil instead.
        /// </summary>
        [Tooltip("Color for slider to display in no update mode")] [SerializeField]
        private Color _noUpdateSlideColor;

        [Tooltip("Color for slider's background to display in no update mode")] [SerializeField]
        private Color _noUpdateSliderBgColor;

        [Tooltip("Card's top frame part image")] [SerializeField]
        private Image _topCardFramePart;

        [Tooltip("Card's bottom frame part image")] [SerializeField]
        private Image _bottomCardFramePart;

        [Tooltip("Card's background image")] [SerializeField]
        private Image _cardBackground;

        /// <summary>
        /// Each image listed in _imagesAffectedBySoldOutState gets this material while sold out.
        /// When the item is available its material is set back to null, which makes Unity fall back
        /// to the default UI material.
        /// </summary>
        [Tooltip("Material to apply on UI elements that have to be turned to B&W appearance when item sold out")]
        [SerializeField]
        private Material _blackAndWhiteUiMaterial;

        [Tooltip("Elements black and white material will be applied on when item in soldout state")] [SerializeField]
        private Image[] _imagesAffectedBySoldOutState;

        /// <summary>
        /// SetCardAvailableView re-enables these, so anything listed here is shown whenever the
        /// item is not sold out, whatever its state in the prefab.
        /// </summary>
        [Tooltip("Elements that will be turned OFF in sold out state")] [SerializeField]
        private GameObject[] _turnOffElementsInSoldOut;

        [Tooltip("Elements that will be turned ON in sold out state")] [SerializeField]
        private GameObject[] _turnOnElementsInSoldOut;

        public override void ApplyModel(BaseStoreItemModel itemModel)
        {
            base.ApplyModel(itemModel);

            UpdateData();
        }

        protected override void OnModelChanged()
        {
            base.OnModelChanged();

            UpdateData();
        }

        /// <summary>
        /// Casts Model to StoreAbilityItemModel, so any other model type throws
        /// InvalidCastException here.
        /// </summary>
        private void UpdateData()
        {
            var abilityModel = (StoreAbilityItemModel) Model;

            // The default view is applied first and the sold-out look is layered on top; when the
            // item is available the sold-out elements are switched back.
            SetCardDefaultView(abilityModel);

            if (abilityModel.IsSoldOut)
            {
                SetCardSoldOutInSoldOut();
            }
            else
            {
                // Needed as well as the sold-out branch: without it, a card that was sold out and
                // then became available would keep its grey material and swapped elements.
                SetCardAvailableView();
            }
        }

        private void SetCardAvailableView()
        {
            foreach (var elementToRepaint in _imagesAffectedBySoldOutState)
            {
                elementToRepaint.material = null;
            }

            foreach (var elementToShow in _turnOffElementsInSoldOut)
            {
                elementToShow.SetActive(true);
            }

            foreach (var elementToHide in _turnOnElementsInSoldOut)
            {
                elementToHide.SetActive(false);
            }
        }

        /// <summary>
        /// Fills every element that doesn't depend on sold-out state. Sprites and display names
        /// come from the SpriteManager and DisplayNameManager singletons, keyed by the model's
        /// ability, rarity, monster flag and currency.
        /// </summary>
        private void SetCardDefaultView(StoreAbilityItemModel abilityModel)
        {
            _abilityNameText.text = DisplayNameManager.instance.GetAbilityName(abilityModel.Ability);
            _abilityImage.sprite = SpriteManager.instance.GetAbilityImage(abilityModel.Ability);

            var cardFrameImages = SpriteManager.instance.GetCardFrameByAbilityRarity(abilityModel.Rarity);

            _topCardFramePart.sprite = cardFrameImages.TopFrameSprite;
            _bottomCardFramePart.sprite = cardFrameImages.BottomFrameSprite;

            if (abilityModel.IsMonsterAbility)
            {
                _cardBackground.sprite = SpriteManager.instance.StoreCardAbilityBackground.MonsterAbilityCardBackground;
            }
            else
            {
                _cardBackground.sprite = SpriteManager.instance.StoreCardAbilityBackground.ArmyAbilityCardBackground;
            }

            _purchaseCurrencyTypeImage.sprite = SpriteManager.instance.GetStoreCurrencyImage(abilityModel.CurrencyType);
            // Invariant culture keeps the price text the same whatever the device's locale.
            _itemPriceText.text = abilityModel.Price.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // When armory data isn't valid, the progress slider, text, icon and bar colors are
            // left as they were from the prefab or the previous model.
            if (abilityModel.HasValidArmoryData)
            {
                SetUpdateProgress(abilityModel.AbilityCurrentProgress, abilityModel.AbilityMaxProgress);
            }

            // Shows the enum member name as it stands, e.g. Legendary.
            _abilityRarityText.text = abilityModel.Rarity.ToString();

            SetColorByRariry(abilityModel.Rarity);
        }

        private void SetCardSoldOutInSoldOut()
        {
            foreach (var elementToRepaint in _imagesAffectedBySoldOutState)
            {
                elementToRepaint.material = _blackAndWhiteUiMaterial;
            }

            foreach (var elementToHide in _turnOffElementsInSoldOut)
            {
                elementToHide.SetActive(false);
            }

            foreach (var elementToShow in _turnOnElementsInSoldOut)
            {
                elementToShow.SetActive(true);
            }
        }

        /// <summary>
        /// Any rarity not matched below keeps the common color set on the first line. Rare maps to
        /// the field named for epic text.
        /// </summary>
        private void SetColorByRariry(AbilityRarityType rarity)
        {
            var color = _commonAbilityTextColor;

            switch (rarity)
            {
                case AbilityRarityType.Common:
                {
                    color = _commonAbilityTextColor;
                    break;
                }
                case AbilityRarityType.Rare:
                {
                    color = _epicAbilityTextColor;
                    break;
                }

                case AbilityRarityType.Legendary:
                {
                    color = _legendaryAbilityTextColor;
                    break;
                }
            }


            _abilityRarityText.color = color;
        }

        /// <summary>
        /// Example: current 7 with max 10 shows "7/10", hides the upgrade icon and uses the
        /// no-update colors. Current 10 or 12 with max 10 counts as upgradable and switches to the
        /// ColorValuesUtil colors; max 0 with current 0 is upgradable too.
        /// </summary>
        public void SetUpdateProgress(int current, int max)
        {
            _abilityProgressText.text = $"{current}/{max}";
            // maxValue is set before value because a Slider clamps value to its range; in the
            // other order, 12 of 15 could be clipped to an old smaller maximum. A value above max,
            // e.g. 12 of 10, fills the bar while the text still reads 12/10.
            _abilityProgressSlider.maxValue = max;
            _abilityProgressSlider.value = current;

            var isUpgradable = current >= max;

            _upgradeIconImage.gameObject.SetActive(isUpgradable);

            var barColor = isUpgradable ? ColorValuesUtil._progressBarUpgradeColor : _noUpdateSlideColor;
            var bgColor = isUpgradable ? ColorValuesUtil._progressBarBgUpgradeColor : _noUpdateSliderBgColor;

            _progressBarImage.color = barColor;
            _progressBarBgImage.color = bgColor;
        }

        /// <summary>
        /// Passes the card's world position from _selfRectTransform to the model's purchase
        /// request.
        /// </summary>
        public void ItemViewClick()
        {
            Model.RequestPurchase(_selfRectTransform.position);
        }
    }
}
