/*
 * Generic base for popups that each accept one request type. TryShow filters requests by type,
 * stores the accepted one, activates the object and hands the request to the subclass's
 * ShowInternal. Hide deactivates the object, lets the subclass clean up, resolves the promise
 * handed out by TryShow, then routes the outcome to the request's confirm or yes/no callback. A
 * subclass may call Hide from within ShowInternal, in which case the promise resolves before
 * TryShow returns.
 */
namespace Assets.Scripts.Lobby.Popups
{
    using Assets.Scripts.Lobby.Popups.Requests;
    using Assets.Scripts.UI;
    using RSG;
    using UnityEngine;

    public abstract class BasePopup<TPopupType> : MonoBehaviour, IPopup where TPopupType : BasePopupRequest 
    {
        private event System.Action PopupClosed;
        protected TextAdapter Text { get { return PopupManager.instance.ContentText; } }
        protected TextAdapter Title { get { return PopupManager.instance.TitleText; } }

        public abstract string Name { get; }

        public bool IsDisplayed { get { return gameObject.activeInHierarchy; } }
        
        private TPopupType _reqeust;

        protected abstract void ShowInternal(TPopupType request);

        public bool TryShow(BasePopupRequest request, out IPromise promise)
        {
            // A request of another type yields null here, so TryShow reports false and the caller
            // can offer the request to a different popup.
            _reqeust = request as TPopupType;
            if (_reqeust == null)
            {
                promise = null;
                return false;
            }
            // The promise resolves on the next close, which may come from ShowInternal itself; the
            // handler clears itself so a popup reused later does not resolve an old promise.
            promise = new Promise(
                (action, action1) =>
                    {
                        PopupClosed += () =>
                            {
                                PopupClosed = null;
                                action.Invoke();
                            };
                    });
            gameObject.SetActive(true);
            ShowInternal(_reqeust);
            return true;
        }

        protected abstract void HideInternal();

        public void Hide(bool isConfirm, bool isForceClose = false)
        {
            // Repeat calls on an already hidden popup do nothing, so the close handlers and
            // callbacks fire at most once per show.
            if (!gameObject.activeSelf)
            {
                return;
            }
            gameObject.SetActive(false);
            HideInternal();
            PopupClosed.SafeInvoke();
            if (_reqeust == null)
            {
                return;
            }
            // Confirm buttons fire only when isConfirm is true; yes/no buttons report either
            // answer unless the close was forced.
            if (_reqeust.ButtonType == PopupButtonType.Confirm && isConfirm)
            {
                _reqeust.ConfirmClickedCallback.SafeInvoke(_reqeust);
            }
            else if(!isForceClose && _reqeust.ButtonType == PopupButtonType.YesNo)
            {
                _reqeust.YesNoClickedCallback.SafeInvoke(_reqeust, isConfirm);
            }
        }
    }
}
