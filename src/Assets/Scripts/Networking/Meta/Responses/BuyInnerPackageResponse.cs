using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Chests;

namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// A package bought with the game's currency, what it gave, and its price from now on.
    /// </summary>
    public class BuyInnerPackageResponse : BaseResponse
    {
        public string PackageId { get; set; }

        public float NewPrice { get; set; }

        public PlayerData PlayerData { get; set; }

        public ArmoryItemData[] Items { get; set; }

        public ClaimChestData ChestData { get; set; }
    }
}
