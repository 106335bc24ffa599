/*
 * Popup request for a chest; the content text is always the empty string, and the chest data is
 * fixed at construction.
 */
using Assets.Scripts.Networking.Meta.Objects;

namespace Assets.Scripts.Lobby.Popups.Requests
{
    public class BeginChestUnlockPopupRequest : BasePopupRequest
    {
        public BeginChestUnlockPopupRequest(string title, PopupButtonType buttonType, ArmyChestData chestData) : base(title, string.Empty, buttonType)
        {
            ChestData = chestData;
        }

        public ArmyChestData ChestData { get; private set; }
    }
}
