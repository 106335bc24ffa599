/*
 * Displays a chest offer in the store: the chest sprite looked up by ChestType, the chest name,
 * the currency icon and the price formatted with invariant culture. ApplyModel and OnModelChanged
 * both call UpdateData after the base class. UpdateData casts Model to StoreChestItemModel, so any
 * other model type throws. ItemViewClick requests a purchase from the card's world position.
 */
using Assets.Scripts.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Cobra.Scripts.UI.Store
{
    public class StoreChestItemView : BaseStoreItemView
    {
        [Tooltip("Image component displays chest image")] [SerializeField]
        private Image _chestImage;

        [Tooltip("Text displays player's arena")] [SerializeField]
        private TextMeshProUGUI _arenaText;

        [Tooltip("Text displays chest's name")] [SerializeField]
        private TextMeshProUGUI _chestNameText;

        [Tooltip("Currency logo image")] [SerializeField]
        private Image _purchaseCurrencyTypeImage;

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
            var chestModel = (StoreChestItemModel) Model;

            _chestImage.sprite = SpriteManager.instance.GetChestImage(chestModel.ChestType);
            _chestNameText.text = chestModel.ChestName;

            _purchaseCurrencyTypeImage.sprite = SpriteManager.instance.GetStoreCurrencyImage(chestModel.CurrencyType);
            _itemPriceText.text = chestModel.Price.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public void ItemViewClick()
        {
            Model.RequestPurchase(_selfRectTransform.position);
        }
    }
}
