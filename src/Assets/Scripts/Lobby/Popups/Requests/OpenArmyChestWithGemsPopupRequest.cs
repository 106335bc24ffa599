/*
 * Popup request carrying chest data fixed at construction, plus a HasEnoughGems flag that stays
 * writable after the request is created.
 */
using Assets.Scripts.Networking.Meta.Objects;

namespace Assets.Scripts.Lobby.Popups.Requests
{
    public class OpenArmyChestWithGemsPopupRequest : BasePopupRequest
    {
        public OpenArmyChestWithGemsPopupRequest(string title, string text, PopupButtonType buttonType, ArmyChestData chestData) : base(title, text, buttonType)
        {
            ChestData = chestData;
        }

        public ArmyChestData ChestData { get; private set; }

        public bool HasEnoughGems { get; set; }
    }
}
