/*
 * Configures one reward card shown when a chest is unlocked. Setup runs five steps in a fixed
 * order: pick the background for the card type, show an ability sprite or the coin or gem icon,
 * format the quantity, toggle the NEW badge, and have the owning ChestUnlockUi apply frame
 * materials. SetCardBackground and SetContent clear their visuals before enabling the right one.
 * Because of that, a view can be set up again for another reward without leftovers.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class ChestUnlockCardView : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("The gameobjects containing the card background visuals")]
        private ChestUnlockUi.CardTypeVisual[] _cardTypeBackgroundVisuals;

        [SerializeField]
        [Tooltip("The card's ability image sprite renderer")]
        private SpriteRenderer _abilityImageSpriteRenderer;

        [SerializeField]
        [Tooltip("The card's coin image container")]
        private GameObject _coinImageContainer;

        [SerializeField]
        [Tooltip("The card's gem image container")]
        private GameObject _gemImageContainer;

        [SerializeField]
        [Tooltip("The text component displaying the received amount of the card")]
        private Text _cardQuantityText;

        [SerializeField]
        [Tooltip("The container holding the NEW visual")]
        private GameObject _newVisual;

        [Header("Focus card detail fields")]
        [Space]
        [SerializeField]
        [Tooltip("The text component displaying the card's item name")]
        private Text _itemNameText;

        [SerializeField]
        [Tooltip("The text component displaying the card's unit type (for ability cards)")]
        private Text _abilityUnitText;

        [SerializeField]
        [Tooltip("The text component displaying the card's armory level (for ability cards)")]
        private Text _abilityLevelText;

        [SerializeField]
        [Tooltip("The text component displaying the card's armory quantity (for ability cards)")]
        private Text _abilityQuantityText;

        [SerializeField]
        [Tooltip("The container holding the received card's quantity bar")]
        private GameObject _abilityQuantityBarContainer;      
        
        [SerializeField]
        [Tooltip("The slider controlling the bar showing the card's inventory quantity")]
        private Slider _abilityQuantityBarSlider;

        [Header("Card renderers")]
        [Space]
        [SerializeField]
        [Tooltip("The renderers for the outer card frame")]
        private Renderer[] _cardOuterFrameRenderers;

        [SerializeField]
        [Tooltip("The renderers for the inner card frame")]
        private Renderer[] _cardInnerFrameRenderers;

        public Text CardQuantityText
        {
            get { return _cardQuantityText; }
        }

        /// <summary>
        /// abilityType only affects Army and Monster cards. materialIndex is passed unchanged to
        /// ChestUnlockUi for both the outer and the inner frame renderers.
        /// </summary>
        public void Setup(ChestUnlockUi chestUnlockUi, ChestUnlockUi.CardType cardType, int amount, AbilityType abilityType = AbilityType.None, bool isNew = false, int materialIndex = 0)
        {
            SetCardBackground(cardType);
            SetContent(cardType, abilityType);
            SetQuantityText(cardType, amount);
            SetNewVisualVisibility(isNew);
            SetCardFrameMaterials(chestUnlockUi, materialIndex);
        }

        private void SetCardFrameMaterials(ChestUnlockUi chestUnlockUi, int materialIndex)
        {
            // The last argument tells ChestUnlockUi which frame set it is styling: true for the
            // outer renderers, false for the inner ones.
            chestUnlockUi.SetCardFrameRendererMaterials(_cardOuterFrameRenderers, materialIndex, true);
            chestUnlockUi.SetCardFrameRendererMaterials(_cardInnerFrameRenderers, materialIndex, false);
        }

        private void SetNewVisualVisibility(bool isNew)
        {
            _newVisual.SetActive(isNew);
        }

        private void SetQuantityText(ChestUnlockUi.CardType cardType, int amount)
        {
            // Currency cards read as a gain and other cards as a count. For example, Coins with
            // 1500 gives "+1,500" under an English culture, and an Army card with 3 gives "x3".
            var prefix = cardType == ChestUnlockUi.CardType.Coins || cardType == ChestUnlockUi.CardType.Gems ?
                "+" : "x";

            // N0 adds culture-specific group separators and no decimals.
            _cardQuantityText.text = prefix + amount.ToString("N0");
        }

        private void SetContent(ChestUnlockUi.CardType cardType, AbilityType abilityType)
        {
            // All three content slots are reset first so a reused card never shows the previous
            // reward's icon next to the new one.
            _coinImageContainer.SetActive(false);
            _gemImageContainer.SetActive(false);
            _abilityImageSpriteRenderer.sprite = null;

            // A card type not listed in this switch leaves all three slots empty.
            switch (cardType)
            {
                case ChestUnlockUi.CardType.Army:
                case ChestUnlockUi.CardType.Monster:
                    TrySetAbilitySprite(abilityType);
                    break;
                case ChestUnlockUi.CardType.Coins:
                    _coinImageContainer.SetActive(true);
                    break;
                case ChestUnlockUi.CardType.Gems:
                    _gemImageContainer.SetActive(true);
                    break;
            }
        }

        private void TrySetAbilitySprite(AbilityType abilityType)
        {
            // With AbilityType.None the sprite stays null as SetContent left it, so the card shows
            // no ability image.
            if (abilityType != AbilityType.None)
            {
                var abilitySprite = SpriteManager.instance.GetAbilityImage(abilityType);
                _abilityImageSpriteRenderer.sprite = abilitySprite;
            }
        }

        private void SetCardBackground(ChestUnlockUi.CardType cardBackgroundType)
        {
            ChestUnlockUi.CardTypeVisual cardVisual;

            // Disable all card background visuals
            for (var i = 0; i < _cardTypeBackgroundVisuals.Length; i++)
            {
                // Every background is hidden first so that at most one stays active after the
                // lookup below.
                cardVisual = _cardTypeBackgroundVisuals[i];
                cardVisual.CardVisual.SetActive(false);
            }

            // Find the correct card background
            cardVisual = _cardTypeBackgroundVisuals.ToList().Find(visual => visual.CardType == cardBackgroundType);
            // If no entry matches, all backgrounds stay hidden. If several match, only the first
            // in array order is shown.
            if (cardVisual != null)
            {
                cardVisual.CardVisual.SetActive(true);
            }
        }
    }
}
