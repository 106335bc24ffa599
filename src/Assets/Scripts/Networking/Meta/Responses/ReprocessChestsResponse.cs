using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Chests;

namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// The daily chests and army chests as they stand now.
    /// </summary>
    public class ReprocessChestsResponse : BaseResponse
    {
        public FreeChestData FreeChest { get; set; }

        public MonsterChestData MonsterChest { get; set; }

        public CrownChestData CrownChest { get; set; }

        public ArmyChestData[] Chests { get; set; }
    }
}
