/*
 * Common data that a popup request hands to PopupManager: title, text, button layout, and the
 * flags for the close button, click-to-close areas and auto-close time.
 */
using System;

namespace Assets.Scripts.Lobby.Popups.Requests
{
    public abstract class BasePopupRequest
    {
        public readonly PopupButtonType ButtonType;

        public bool HasCloseButton = true;

        public bool BodyClickCloses;

        /// <summary>
        /// Seconds before PopupManager force-closes the popup; the default 0 disables the timer.
        /// </summary>
        public float AutoCloseAfterTime;

        public bool BackgroundClickCloses;

        public Action<BasePopupRequest> ConfirmClickedCallback;

        public Action<BasePopupRequest, bool> YesNoClickedCallback;

        public string Text { get; protected set; }

        public string Title { get; protected set; }

        protected BasePopupRequest(string title, string text, PopupButtonType buttonType)
        {
            Text = text;
            Title = title;
            ButtonType = buttonType;
        }
    }
}
