/*
 * Drives the narrator popup through its Animator. Show stores the text, sets the show trigger and
 * returns a promise, and Close sets the close trigger. Awake pairs the two animator state names
 * with OnPopupOpened and OnPopupClosed through an AnimatorTriggersController, and those callbacks
 * keep _isPopupVisible in step and raise PopupOpened and PopupClosed. The promise from Show is
 * resolved in OnPopupClosed, so a caller waiting on it continues once the close state is reached,
 * not when Close is called. Clicks arrive through PopupAreaClicked and are passed on as
 * PopupClicked.
 */
using System;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.Animation.StateMachineTriggers;
using RSG;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Popups
{
    public class NarratorPopupController : MonoBehaviour
    {
        public event Action PopupOpened;
        public event Action PopupClosed;
        public event Action PopupClicked;

        private const string POPUP_BEGIN_SHOW_STATE_NAME = "show_popup";
        private const string POPUP_BEGIN_CLOSE_STATE_NAME = "close_popup";

        [SerializeField]
        private Animator _popupAnimator;

        [SerializeField]
        private TextMeshProUGUI _popupText;

        private AnimatorTriggersController _animatorTriggers;
        /// <summary>
        /// Set only by the animator callbacks, so it stays false between Show and the moment the
        /// show state is reached.
        /// </summary>
        private bool _isPopupVisible;
        private Promise _showPopupPromise;

        public void PopupAreaClicked()
        {
            PopupClicked.SafeInvoke();
        }

        private void Awake()
        {
            _isPopupVisible = false;
            var triggersData = new[]
            {
                new AnimatorStateTriggerData(POPUP_BEGIN_SHOW_STATE_NAME, null, OnPopupOpened),
                new AnimatorStateTriggerData(POPUP_BEGIN_CLOSE_STATE_NAME, null, OnPopupClosed),
            };

            _animatorTriggers = new AnimatorTriggersController(_popupAnimator, triggersData);
        }

        private void OnPopupOpened()
        {
            _isPopupVisible = true;
            PopupOpened.SafeInvoke();
        }

        private void OnPopupClosed()
        {
            _isPopupVisible = false;
            _showPopupPromise?.Resolve();

            PopupClosed.SafeInvoke();
        }

        private void OnDestroy()
        {
            // Releases the trigger controller built in Awake from the same animator.
            _animatorTriggers.Dispose();
        }

        public IPromise Show(NarratorPopupRequest request)
        {
            _showPopupPromise = new Promise();
            _popupText.text = request.PopupText;

            _popupAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.ShowNarratorPopup]);

            return _showPopupPromise;
        }

        /// <summary>
        /// Changes the label while the popup is shown, without setting any animator trigger.
        /// </summary>
        public void UpdatePopupText(string newText)
        {
            _popupText.text = newText;
        }

        public void Close()
        {
            _popupAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.CloseNarratorPopup]);
        }

        public bool IsPopupVisible => _isPopupVisible;
    }
}
