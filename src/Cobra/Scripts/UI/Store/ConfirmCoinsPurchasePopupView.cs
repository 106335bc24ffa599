/*
 * Fills the coin-purchase confirmation popup and opens it. The confirm callback and the optional
 * close callback are stored for the base class click handlers. SpriteManager picks the coin pile
 * sprite from the gem price, and the amount and price labels are written before the base Show
 * activates the view.
 */
using System;
using System.Globalization;
using Assets.Scripts.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Cobra.Scripts.UI.Store
{
    public class ConfirmCoinsPurchasePopupView : BaseStorePopupView
    {
        [Tooltip("Coins pile image")] [SerializeField]
        private Image _goldPileImage;

        [SerializeField] [Tooltip("Coins amount text")]
        private TextMeshProUGUI _coinsAmountText;

        [SerializeField] [Tooltip("Price in gems text")]
        private TextMeshProUGUI _gemsPriceText;

        public void Show(int coinsAmountToBy, float gemsPrice, Action confirmCallback, Action closeCallback = null)
        {
            _confirmCallback = confirmCallback;
            _closeCallback = closeCallback;
            _goldPileImage.sprite = MonoSingleton<SpriteManager>.instance.GetStoreCoinsImageForAmount(gemsPrice);
            _coinsAmountText.text = $"x {coinsAmountToBy}";
            // Invariant culture keeps a period as the decimal separator on every device locale, so
            // 2.5 shows as "2.5" and not "2,5".
            _gemsPriceText.text = $"{gemsPrice.ToString(CultureInfo.InvariantCulture)}";
            Show();
        }
    }
}
