/*
 * Popup request that adds only a name string to the title, text and button layout.
 */
namespace Assets.Scripts.Lobby.Popups.Requests
{
    public class BasicTextPopupRequest : BasePopupRequest
    {
        public readonly string Name;

        public BasicTextPopupRequest(string title, string text, PopupButtonType buttonType, string name) : base(title, text, buttonType)
        {
            Name = name;
        }
    }
}
