/*
 * Shared base for store popups: Awake enables input and routes background clicks to the same path
 * as the close button, while Show and Hide switch the popup and its background on and off
 * together. Subclasses store _confirmCallback and _closeCallback before they call Show. Background
 * and close clicks hide the popup and then run the close callback. Confirm goes through the
 * overridable Close before it runs the confirm callback. All three click handlers return early
 * while IsInputEnabled is false.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Cobra.Scripts.UI.Store
{
    public class BaseStorePopupView : MonoBehaviour
    {
        [SerializeField] [Tooltip("Popup title text")]
        protected TextMeshProUGUI _popupTitleText;

        [Tooltip("Background's button component")] [SerializeField]
        protected Button _backgroundButton;

        /// <summary>
        /// Set true in Awake; while false, the three click handlers do nothing.
        /// </summary>
        protected bool IsInputEnabled { get; set; }

        protected Action _confirmCallback;
        protected Action _closeCallback;

        protected virtual void Awake()
        {
            IsInputEnabled = true;
            _backgroundButton.onClick.AddListener(OnBackgroundClicked);
        }

        protected void Show()
        {
            _backgroundButton.gameObject.SetActive(true);
            gameObject.SetActive(true);
        }

        public virtual void OnBackgroundClicked()
        {
            if (!IsInputEnabled) return;
            
            // A click that arrives after the popup was hidden does not run the close callback
            // again.
            if (!gameObject.activeInHierarchy) return;
            Hide();
            _closeCallback.SafeInvoke(true);
        }

        public virtual void OnPopupCloseButtonClick()
        {
            if (!IsInputEnabled) return;
            
            Hide();
            _closeCallback.SafeInvoke(true);
        }

        protected virtual void Hide()
        {
            _backgroundButton.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }

        public virtual void Close()
        {
            Hide();
        }

        public virtual void OnConfirmButtonClicked()
        {
            if (!IsInputEnabled) return;
            
            // Calls Close rather than Hide, so a subclass override of Close also applies on
            // confirm.
            Close();
            _confirmCallback.SafeInvoke(true);
        }
    }
}
