using System.Collections.Generic;
using Assets.Abilities;
using Assets.Scripts.Types;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using MideRel.Configuration.Interfaces;

namespace Assets.Scripts.Abilities.Simple_Attributes
{
    /// <summary>
    /// The level formulas of the ability attributes, from the settings section of this name: one
    /// default per attribute, which an ability may override. {BASE} and {LEVEL} stand for the
    /// attribute's configured value and the ability's level.
    /// </summary>
    public class AbilityFormulasConfiguration : IConfigurable
    {
        private static AbilityFormulasConfiguration _instance;

        public static AbilityFormulasConfiguration Instance
        {
            get
            {
                return _instance ?? (_instance = new ConfigurationManager(ConfigurationSettings.Instance.Data).GetConfiguration<AbilityFormulasConfiguration>());
            }
        }

        public Dictionary<SimpleAttributeType, string> DefaultFormulas { get; set; } = new Dictionary<SimpleAttributeType, string>();

        public Dictionary<AbilityType, Dictionary<SimpleAttributeType, string>> AbilityFormulas { get; set; } = new Dictionary<AbilityType, Dictionary<SimpleAttributeType, string>>();

        public string GetFormula(AbilityType abilityType, SimpleAttributeType attributeType)
        {
            Dictionary<SimpleAttributeType, string> abilityFormulas;
            string formula;
            if (AbilityFormulas.TryGetValue(abilityType, out abilityFormulas) && abilityFormulas.TryGetValue(attributeType, out formula))
            {
                return formula;
            }
            if (DefaultFormulas.TryGetValue(attributeType, out formula))
            {
                return formula;
            }
            throw new KeyNotFoundException($"No formula for {attributeType} of {abilityType} in {nameof(AbilityFormulasConfiguration)}");
        }
    }
}
