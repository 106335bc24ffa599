using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;

namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// An item's state after an upgrade, and the player's data after paying for it.
    /// </summary>
    public class UpgradeItemResponse : BaseResponse
    {
        public AbilityType Id { get; set; }

        public int CurrentLevel { get; set; }

        public int CurrentAmount { get; set; }

        public ItemUpgradeData UpgradeData { get; set; }

        public PlayerData PlayerData { get; set; }
    }
}
