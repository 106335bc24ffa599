/*
 * Routes popup requests to one of several child popup components and manages the shared frame
 * around them: title and content text, close, confirm and yes/no buttons, click-to-close areas,
 * and an optional auto-close timer. ShowPopup fills the shared texts and offers the request to
 * each child in turn until one accepts. It then sets up the shared controls from the request,
 * raises PopupOpened and forces a layout rebuild. Close, ConfirmClicked and the yes/no handlers
 * hide every child and turn the container off; Close reports the displayed popup through Closed,
 * and ConfirmClicked reports it through ClickedConfirm. While a timer runs, _onlyForceClose makes
 * non-forced closes do nothing.
 */
using System;
using System.Collections;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Types;
using Assets.Scripts.UI;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Popups
{
    public class PopupManager : MonoSingleton<PopupManager>
    {
        public event Action<IPopup> PopupOpened;

        public event Action<IPopup, PopupTerminationType> ClickedConfirm;

        public event Action<IPopup, PopupTerminationType> Closed;

        [Tooltip("The main container that holds the entire generic popup structure")]
        [SerializeField]
        private GameObject _popupContainer;

        [Tooltip("The shared close button")]
        [SerializeField]
        private GameObject _closeButton;

        [Tooltip("The shared confirm button")]
        [SerializeField]
        private GameObject _confirmButton;

        [Tooltip("The button used for popups that close on any click")]
        [SerializeField]
        private Button _bodyButton;

        [Tooltip("The button used for popups that close on any click on the background")]
        [SerializeField]
        private Button _backgroundBody;

        [SerializeField]
        [Tooltip("The shared background click blocker")]
        private Image _clickBlocker;

        [Tooltip("The shared background click blocker")]
        [SerializeField]
        private GameObject _yesNoButtonContainer;

        [SerializeField]
        [Tooltip("The title text")]
        private TextAdapter _titleText;

        [SerializeField]
        [Tooltip("The content text")]
        private TextAdapter _contentText;

        /// <summary>
        /// Every IPopup under this object, inactive ones included, is gathered once in
        /// InternalInit; array order decides which popup ShowPopup tries first.
        /// </summary>
        private IPopup[] _popups;

        /// <summary>
        /// True while an auto-close timer is pending; Close(false, ...) then returns without hiding
        /// anything, while Close() and BackgroundClose() pass true and ignore it.
        /// </summary>
        private bool _onlyForceClose;

        public TextAdapter TitleText
        {
            get { return _titleText; }
        }

        public TextAdapter ContentText
        {
            get { return _contentText; }
        }

        protected override void InternalInit()
        {
            _popups = GetComponentsInChildren<IPopup>(true);
            // Starts with everything hidden and the container off; Closed is raised here only if
            // some popup already reports itself as displayed.
            Close();
        }

        protected override void InternalOnDestroy()
        {
            // Drops all subscribers so this singleton stops holding handlers of other objects.
            PopupOpened = null;
            ClickedConfirm = null;
            Closed = null;
        }

        public void Close()
        {
            Close(true, PopupTerminationType.CloseClicked);
        }

        public void BackgroundClose()
        {
            Close(true, PopupTerminationType.BackgroundClicked);
        }

        public void Close(bool forceClose = true, PopupTerminationType popupTerminationType = PopupTerminationType.ForcefullyClosed)
        {
            if (_onlyForceClose && !forceClose)
            {
                return;
            }

            IPopup currentlyDisplayed = null;

            // If more than one popup reports IsDisplayed, the last one in array order is passed to
            // Closed.
            foreach (IPopup popup in _popups)
            {
                if (popup.IsDisplayed)
                {
                    currentlyDisplayed = popup;
                }

                popup.Hide(false, forceClose);
            }

            _popupContainer.SetActive(false);

            if (currentlyDisplayed != null)
            {
                ActionExtensions.SafeInvoke(Closed, currentlyDisplayed, popupTerminationType, true);
            }
        }

        /// <summary>
        /// Hides every popup with true as the first Hide argument and raises no event; unlike
        /// Close, it leaves _onlyForceClose and any running timer as they are.
        /// </summary>
        public void OnYesClicked()
        {
            foreach (IPopup popup in _popups)
            {
                popup.Hide(true, false);
            }

            _popupContainer.SetActive(false);
        }

        public void OnNoClicked()
        {
            foreach (IPopup popup in _popups)
            {
                popup.Hide(false, false);
            }

            _popupContainer.SetActive(false);
        }

        public void ConfirmClicked()
        {
            IPopup currentlyDisplayed = null;

            foreach (IPopup popup in _popups)
            {
                if (popup.IsDisplayed)
                {
                    currentlyDisplayed = popup;
                }

                popup.Hide(true, false);
            }

            _popupContainer.SetActive(false);

            // Raised even when no popup was displayed, in which case the popup argument is null.
            ActionExtensions.SafeInvoke(ClickedConfirm, currentlyDisplayed, PopupTerminationType.ConfirmClicked, true);
        }

        public IPromise ShowPopup(BasePopupRequest popupRequest)
        {
            if (popupRequest == null)
            {
                // A null request displays nothing and gets a fresh promise that nothing here
                // resolves.
                return new Promise();
            }

            // Cancels a pending AutoForceClose from an earlier popup so it cannot close this one.
            StopAllCoroutines();
            _titleText.text = popupRequest.Title;
            _contentText.text = popupRequest.Text;
            bool foundPopup = false;
            IPromise promise = new Promise();
            IPopup displayedPopup = null;

            // The first popup whose TryShow accepts wins; popups tried before it are hidden, and
            // those after it are left untouched. Each attempt overwrites promise, so on failure
            // the result is the last popup's out value, or the initial promise if there are no
            // popups.
            foreach (IPopup popup in _popups)
            {
                if (popup.TryShow(popupRequest, out promise))
                {
                    displayedPopup = popup;
                    foundPopup = true;
                    break;
                }

                popup.Hide(false, false);
            }

            if (!foundPopup)
            {
                Debug.LogWarning("Failed to find popup to handle " + popupRequest.GetType());
                return promise;
            }

            _yesNoButtonContainer.SetActive(popupRequest.ButtonType == PopupButtonType.YesNo);
            _confirmButton.SetActive(popupRequest.ButtonType == PopupButtonType.Confirm);
            _closeButton.SetActive(popupRequest.HasCloseButton);
            _backgroundBody.enabled = popupRequest.BackgroundClickCloses;
            _bodyButton.enabled = popupRequest.BodyClickCloses;

            ActionExtensions.SafeInvoke(PopupOpened, displayedPopup, true);

            // Example: AutoCloseAfterTime 3 starts a 3-second timer that ends in Close(true,
            // Timeout); zero or a negative value means no timer and allows normal closes.
            if (popupRequest.AutoCloseAfterTime > 0)
            {
                StartCoroutine(AutoForceClose(popupRequest.AutoCloseAfterTime));
                _onlyForceClose = true;
            }
            else
            {
                _onlyForceClose = false;
            }

            // Activated before the layout pass because GetComponentsInChildren without
            // includeInactive skips components on inactive objects.
            _popupContainer.SetActive(true);
            ContentSizeFitter[] fitters = _popupContainer.GetComponentsInChildren<ContentSizeFitter>();

            // Fitters are rebuilt first and vertical layout groups second, each immediately, so
            // sizes match the new texts in this frame.
            foreach (ContentSizeFitter fitter in fitters)
            {
                fitter.enabled = true;
                fitter.SetLayoutVertical();
                LayoutRebuilder.ForceRebuildLayoutImmediate(fitter.transform as RectTransform);
            }

            VerticalLayoutGroup[] layoutGroups = _popupContainer.GetComponentsInChildren<VerticalLayoutGroup>();

            foreach (VerticalLayoutGroup layoutGroup in layoutGroups)
            {
                layoutGroup.enabled = true;
                layoutGroup.SetLayoutVertical();
                LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup.transform as RectTransform);
            }

            return promise;
        }

        private IEnumerator AutoForceClose(float autoCloseAfterTime)
        {
            yield return new WaitForSeconds(autoCloseAfterTime);
            Close(true, PopupTerminationType.Timeout);
        }

        /// <summary>
        /// Runs on both pausing and resuming because the argument is not checked; it is a forced
        /// close, so it also ends auto-close popups.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            Close();
        }
    }
}
