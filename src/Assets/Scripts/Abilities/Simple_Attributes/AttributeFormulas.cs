/*
 * Computes an attribute value by taking the formula configured for an ability and attribute,
 * substituting the level and base value into its placeholders, and evaluating the resulting
 * expression.
 */
using System;
using System.Globalization;
using Assets.Abilities;
using Assets.Scripts.Utils;
using Assets.Scripts.Types;

namespace Assets.Scripts.Abilities.Simple_Attributes
{
    public static class AttributeFormulas
    {
        const string LevelParameter = "{LEVEL}";
        const string BaseParameter = "{BASE}";

        private static readonly ExpressionParser Parser = new ExpressionParser();

        public static float CalculateResult(float baseValue, int level, SimpleAttributeType simpleAttributeType, AbilityType abilityType)
        {
            var formula = AbilityFormulasConfiguration.Instance.GetFormula(abilityType, simpleAttributeType);
            formula = formula.Replace(LevelParameter, level.ToString());
            // The base value is rounded to two decimals and formatted with the invariant culture,
            // so it always uses a dot. For example, base 10.456 with level 3 turns "{BASE} *
            // {LEVEL}" into "10.46 * 3".
            formula = formula.Replace(BaseParameter, Math.Round(baseValue, 2).ToString(CultureInfo.InvariantCulture));

            return Parser.Evaluate(formula);
        }
    }
}
