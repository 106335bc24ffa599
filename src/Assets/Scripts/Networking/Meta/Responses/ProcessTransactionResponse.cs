using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Chests;

namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// A verified app store purchase and what it gave.
    /// </summary>
    public class ProcessTransactionResponse : BaseResponse
    {
        public string TransactionId { get; set; }

        public string InternalCode { get; set; }

        public PlayerData PlayerData { get; set; }

        public ArmoryItemData[] Items { get; set; }

        public ClaimChestData ChestData { get; set; }
    }
}
