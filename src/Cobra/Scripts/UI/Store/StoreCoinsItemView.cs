/*
 * Displays a coin pack in the store: the currency icon, price, pack name, coin amount, and a
 * coin-pile sprite that SpriteManager chooses from that amount, so packs of different sizes can
 * show different piles. ApplyModel and OnModelChanged both refresh everything through UpdateData
 * after calling the base class. A click asks the model to purchase from the card's world position.
 */
using Assets.Scripts.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Cobra.Scripts.UI.Store
{
    public class StoreCoinsItemView : BaseStoreItemView
    {
        [Tooltip("Image displays pile of coins")] [SerializeField]
        private Image _cashItemImage;

        [Tooltip("Currency logo image")] [SerializeField]
        private Image _currencyLogoImage;

        [Tooltip("Text component displays pack's names")] [SerializeField]
        private TextMeshProUGUI _coinsPackNameText;

        [Tooltip("Text represents coins amount in current package")] [SerializeField]
        private TextMeshProUGUI _coinsAmountText;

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

        private void UpdateData()
        {
            // A model that isn't a StoreCoinsItemModel makes this cast throw InvalidCastException.
            var coinsModel = (StoreCoinsItemModel) Model;

            _currencyLogoImage.sprite = SpriteManager.instance.GetStoreCurrencyImage(coinsModel.CurrencyType);
            _itemPriceText.text = coinsModel.Price.ToString(System.Globalization.CultureInfo.InvariantCulture);

            _cashItemImage.sprite = SpriteManager.instance.GetStoreCoinsImageForAmount(coinsModel.Amount);

            _coinsPackNameText.text = coinsModel.CoinsPackName;
            _coinsAmountText.text = coinsModel.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public void ItemViewClick()
        {
            Model.RequestPurchase(_selfRectTransform.position);
        }
    }
}
