using System.Collections.Generic;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;

namespace Assets.Scripts.Analytics.Events.Data
{
    /// <summary>
    /// An ability upgrade the meta server accepted: what it cost, the reply and the attributes
    /// it changed.
    /// </summary>
    public class ArmoryAbilitySuccessfulUpgradeData
    {
        public ArmoryAbilitySuccessfulUpgradeData(ItemUpgradeData upgradeData, UpgradeItemResponse upgradeItemResponse,
            List<ArmoryAbilityAttributeUpgradeData> armoryAbilityAttributeDatas)
        {
            UpgradeData = upgradeData;
            UpgradeItemResponse = upgradeItemResponse;
            ArmoryAbilityAttributeDatas = armoryAbilityAttributeDatas;
        }

        public ItemUpgradeData UpgradeData { get; private set; }

        public UpgradeItemResponse UpgradeItemResponse { get; private set; }

        public IEnumerable<ArmoryAbilityAttributeUpgradeData> ArmoryAbilityAttributeDatas { get; private set; }
    }
}
