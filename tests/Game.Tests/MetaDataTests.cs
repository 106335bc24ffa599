using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Newtonsoft.Json;
using Xunit;

namespace Game.Tests
{
    public class MetaDataTests
    {
        [Fact]
        public void ReplyReadsItemNamesAndItsStatusDecidesIsOk()
        {
            var ok = JsonConvert.DeserializeObject<UpgradeItemResponse>("{\"Id\":\"Bite\",\"CurrentLevel\":2}");
            var failed = JsonConvert.DeserializeObject<UpgradeItemResponse>("{\"StatusCode\":4,\"Error\":\"no\"}");

            Assert.Equal(AbilityType.Bite, ok.Id);
            Assert.True(ok.IsOk);
            Assert.Equal(StatusCodeType.InsufficientAmountForLevelUp, failed.StatusCode);
            Assert.False(failed.IsOk);
        }

        [Fact]
        public void LoadoutSentAsBytesKeepsItsSlotsAndMissingSlotsReadNone()
        {
            var sent = new UnitEquippedItems(UnitType.Soldier, new[] { AbilityType.Minigun });
            var received = new UnitEquippedItems(UnitType.Soldier, sent.AbilitiesAsBytes);

            Assert.Equal(AbilityType.Minigun, received[0]);
            Assert.Equal(AbilityType.None, received[2]);
            received[2] = AbilityType.LaserBeam;
            Assert.Equal(new[] { AbilityType.Minigun, AbilityType.None, AbilityType.LaserBeam }, received.Abilities);
        }
    }
}
