using Assets.Abilities;
using Assets.Scripts.Abilities.Simple_Attributes;
using Assets.Scripts.Types;
using Xunit;

namespace Game.Tests
{
    public class AbilitiesTests
    {
        [Fact]
        public void AttributeFormulaOfTheSettingsIsEvaluatedForTheLevel()
        {
            // Settings: damage "{BASE}*(1+{LEVEL}*0.1)", cooldown "{BASE}/(1+{LEVEL}*0.1)".
            Assert.Equal(13f, AttributeFormulas.CalculateResult(10f, 3, SimpleAttributeType.Damage, AbilityType.Minigun), 3);
            Assert.Equal(10f / 1.3f, AttributeFormulas.CalculateResult(10f, 3, SimpleAttributeType.Cooldown, AbilityType.Minigun), 3);
        }
    }
}
