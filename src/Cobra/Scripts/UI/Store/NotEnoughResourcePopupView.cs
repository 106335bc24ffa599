using System;
using TMPro;
using UnityEngine;

namespace Cobra.Scripts.UI.Store
{
    /// <summary>
    /// Tells the player a purchase needs more of a currency than they hold; confirming leads to where it is sold.
    /// </summary>
    public class NotEnoughResourcePopupView : BaseStorePopupView
    {
        [SerializeField] [Tooltip("Popup body text")]
        private TextMeshProUGUI _popupBodyText;

        public void Show(string title, string body, Action confirmCallback, Action closeCallback = null)
        {
            _confirmCallback = confirmCallback;
            _closeCallback = closeCallback;
            _popupTitleText.text = title;
            _popupBodyText.text = body;
            Show();
        }
    }
}
