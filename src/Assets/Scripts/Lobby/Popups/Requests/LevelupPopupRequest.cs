/*
 * Popup request that adds a level number and a chest type to the title, text and button layout;
 * both are fixed at construction.
 */
using Assets.Scripts.Networking.Meta.Types;

namespace Assets.Scripts.Lobby.Popups.Requests
{
    public class LevelupPopupRequest : BasePopupRequest
    {
        public LevelupPopupRequest(string title, string text, PopupButtonType buttonType, int level, ChestType chestType) : base(title, text, buttonType)
        {
            Level = level;
            ChestType = chestType;
        }

        public int Level { get; private set; }

        public ChestType ChestType { get; private set; }
    }
}
