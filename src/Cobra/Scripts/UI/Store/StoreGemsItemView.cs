/*
 * Displays a gem pack in the store: the currency icon, pack name, gem amount and a gem sprite that
 * SpriteManager picks from that amount. Unlike the coin and chest cards, the price text is the
 * model's preformatted FormatedPrice string, not a number formatted here. ApplyModel refreshes
 * after the base class, while OnModelChanged calls UpdateData directly.
 */
using Assets.Scripts.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Cobra.Scripts.UI.Store
{
    public class StoreGemsItemView : BaseStoreItemView
    {
        [Tooltip("Gems image")] [SerializeField]
        private Image _gemsItemImage;

        [Tooltip("Currency logo image")] [SerializeField]
        private Image _currencyLogoImage;

        [Tooltip("Text component holding package name")] [SerializeField]
        private TextMeshProUGUI _packageNameText;

        [Tooltip("Text represents gems amount in current package")] [SerializeField]
        private TextMeshProUGUI _gemsAmountText;

        public override void ApplyModel(BaseStoreItemModel itemModel)
        {
            base.ApplyModel(itemModel);

            UpdateData();
        }

        protected override void OnModelChanged()
        {
            UpdateData();
        }

        private void UpdateData()
        {
            var gemsModel = (StoreGemsItemModel) Model;

            // Currency type and amount are read through the base Model, while the name and price
            // need the cast to StoreGemsItemModel.
            _currencyLogoImage.sprite = SpriteManager.instance.GetStoreCurrencyImage(Model.CurrencyType);
            _itemPriceText.text = gemsModel.FormatedPrice;

            _packageNameText.text = gemsModel.GemsPackageName;
            _gemsItemImage.sprite = SpriteManager.instance.GetStoreGemsImageForAmount(Model.Amount);
            _gemsAmountText.text = gemsModel.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public void ItemViewClick()
        {
            Model.RequestPurchase(_selfRectTransform.position);
        }
    }
}
