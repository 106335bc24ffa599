/*
 * Singleton front for tutorial popups that shows and closes the narrator popup and manages a
 * background blocker made of an Image and a Button. ShowNarratorPopup sets up the blocker from the
 * request, hands off to NarratorPopupController.Show and returns its promise. CloseNarratorPopup
 * closes the popup only when the controller reports it visible, and then hides the blocker. Popup
 * clicks are relayed from the controller's PopupClicked to NarratorPopupClicked, and blocker
 * clicks come in through BackgroundBlockerClicked as BackgroundClicked. InternalInit subscribes
 * and hides the blocker, and InternalOnDestroy unsubscribes.
 */
using System;
using Assets.Scripts.Utils;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Tutorial.Popups
{
    public class TutorialPopups : MonoSingleton<TutorialPopups>
    {
        public event Action NarratorPopupClicked;
        public event Action BackgroundClicked;

        [SerializeField]
        private NarratorPopupController _narratorPopupController;

        [SerializeField]
        private Image _backgroundBlockerImage;

        [SerializeField]
        private Button _backgroundBlockerButton;

        public IPromise ShowNarratorPopup(NarratorPopupRequest request)
        {
            if(request == null)
            {
                // A null request leaves the blocker and the popup untouched and returns a fresh
                // promise.
                Debug.LogError("Attemp to display narrator popup with empty request");
                return new Promise();
            }

            if (request.ShowBackgroundBlocker)
            {
                ShowBackgroundBlocker(request.IsBackgroundBlockerClickable);
            }
            else
            {
                HideBackgroundBlocker();
            }

            return _narratorPopupController.Show(request);
        }

        public void SetNarratorPopupText(string text)
        {
            _narratorPopupController.UpdatePopupText(text);
        }

        public void CloseNarratorPopup()
        {
            // A close requested before the show state is reached, while IsPopupVisible is still
            // false, is ignored and the blocker stays as it is.
            if (!_narratorPopupController.IsPopupVisible)
            {
                return;
            }

            _narratorPopupController.Close();
            HideBackgroundBlocker();
        }

        private void ShowBackgroundBlocker(bool clickable)
        {
            _backgroundBlockerImage.enabled = true;
            // When clickable is false the image is still drawn but ignores raycasts, so it neither
            // stops nor reports clicks.
            _backgroundBlockerImage.raycastTarget = clickable;
            _backgroundBlockerButton.enabled = clickable;
            _backgroundBlockerButton.interactable = clickable;
        }

        private void HideBackgroundBlocker()
        {
            // raycastTarget is left as last set; ShowBackgroundBlocker sets it again on the next
            // show.
            _backgroundBlockerImage.enabled = false;
            _backgroundBlockerButton.enabled = false;
        }

        public void BackgroundBlockerClicked()
        {
            BackgroundClicked.SafeInvoke();
        }

        protected override void InternalInit()
        {
            SubscribeToPopupsEvents();
            HideBackgroundBlocker();
        }

        protected override void InternalOnDestroy()
        {
            UnsubscribeFromPopupsEvents();
        }

        private void SubscribeToPopupsEvents()
        {
            // Removing before adding keeps a repeated InternalInit from adding the handler twice.
            _narratorPopupController.PopupClicked -= OnNarratorPopupClicked;
            _narratorPopupController.PopupClicked += OnNarratorPopupClicked;
        }

        private void UnsubscribeFromPopupsEvents()
        {
            _narratorPopupController.PopupClicked -= OnNarratorPopupClicked;
        }

        private void OnNarratorPopupClicked()
        {
            NarratorPopupClicked.SafeInvoke();
        }
    }
}
