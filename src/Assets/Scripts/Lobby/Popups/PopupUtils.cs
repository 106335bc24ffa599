using Assets.Scripts.Lobby.Popups.Requests;

namespace Assets.Scripts.Lobby.Popups
{
    /// <summary>
    /// Popups that several flows show alike.
    /// </summary>
    public static class PopupUtils
    {
        /// <summary>
        /// Tells the player that this version is outdated; the popup cannot be dismissed, since no retry can
        /// succeed with this version.
        /// </summary>
        public static void ShowNewGameVersionPopup()
        {
            var request = new BasicTextPopupRequest(
                "New version available",
                "Please update the game to keep playing",
                PopupButtonType.Confirm,
                "New game version")
            {
                HasCloseButton = false,
                BodyClickCloses = false,
                BackgroundClickCloses = false
            };

            PopupManager.instance.ShowPopup(request);
        }
    }
}
