/*
 * Fills an array of ArmoryAbilityAttribute rows for one ability. Bind loads the ability's prefab
 * and attributes, adds the spawned prefab's attributes when the ability is a SpawnAbility, merges
 * them so each type appears once, then binds and refreshes one row per attribute with the player's
 * data. GetAbilityAttributeUpgradeDatas reads the values back from the rows, so it needs Bind
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Abilities;
using Assets.Scripts.Abilities;
using Assets.Scripts.Abilities.Simple_Attributes;
using Assets.Scripts.Analytics.Events.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Armory
{
    public class ArmoryAbilityAttributesSetter : IDisposable
    {
        /// <summary>
        /// Count of unique attribute types, set by GetUniqueAttributes; it can exceed the number of
        /// rows, which then caps what is shown and reported.
        /// </summary>
        public int NumberOfAttributes { get; private set; }

        private BaseAbility _displyedAbilityPrefab;
        private SimpleAbilityAttributes _attributes;
        private SimpleAbilityAttributes _secondaryAttributes;
        private AbilityType _abilityType;
        private ArmoryAbilityAttribute[] _armoryAbilityAttributesPlaceHolder;

        /// <summary>
        /// With no SimpleAbilityAttributes on the prefab it warns and returns, leaving the rows and
        /// NumberOfAttributes as they were.
        /// </summary>
        public void Bind(AbilityType abilityType, ArmoryAbilityAttribute[] armoryAbilityAttributesPlaceHolder, bool showUpgradeValueOverride, bool setTextValue)
        {
            _armoryAbilityAttributesPlaceHolder = armoryAbilityAttributesPlaceHolder;
            _abilityType = abilityType;
            _displyedAbilityPrefab = GameResourceManager.AbilityResourceManager.GetPrefab(abilityType);
            _attributes = _displyedAbilityPrefab.GetComponent<SimpleAbilityAttributes>();

            if (_attributes == null)
            {
                Debug.LogWarningFormat("No SimpleAbilityAttributes on ability {0}.", abilityType);
                return;
            }

            TryGetSpawnableAttributes();

            SetUpAttributes(showUpgradeValueOverride, setTextValue);
        }

        private void TryGetSpawnableAttributes()
        {
            // Only spawn abilities have a second attribute source; others leave
            // _secondaryAttributes empty.
            _secondaryAttributes = null;
            var spawnableAbilityPrefab = _displyedAbilityPrefab as SpawnAbility;

            if (spawnableAbilityPrefab == null)
            {
                return;
            }

            // The spawned prefab comes from the ability's SpawnableType; when missing, the error
            // is logged and the secondary source stays null.
            var spawn = GameResourceManager.SpawnablesResourceManager.GetPrefab(spawnableAbilityPrefab.SpawnableType);
            if (spawn == null)
            {
                Debug.LogError("spawn prefab not found, ArmoryAbilityAttributesSetter");
                return;
            }
            _secondaryAttributes = spawn.GetComponent<SimpleAbilityAttributes>();
        }

        private void SetUpAttributes(bool showUpgradeValueOverride, bool setTextValue)
        {
            // When this data is null, RefreshData falls back to level 1.
            var data = PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(_abilityType);
            var attributesToSetUp = GetUniqueAttributes();
            var numberOfAttributes = attributesToSetUp.Length;

            // Attributes beyond the row count are not shown, e.g. 3 attributes with 2 rows bind
            // only 2.
            if (attributesToSetUp.Length > _armoryAbilityAttributesPlaceHolder.Length)
            {
                numberOfAttributes = _armoryAbilityAttributesPlaceHolder.Length;
            }

            for (var i = 0; i < numberOfAttributes; i++)
            {
                _armoryAbilityAttributesPlaceHolder[i].Bind(attributesToSetUp[i]);
                _armoryAbilityAttributesPlaceHolder[i].RefreshData(data, showUpgradeValueOverride, setTextValue);
            }
        }

        /// <summary>
        /// The ability's own attributes go in first, so on a shared type its entry wins, e.g.
        /// ability Damage and Range plus spawnable Damage and Duration give three entries, with
        /// Damage from the ability.
        /// </summary>
        private SimpleAbilityAttribute[] GetUniqueAttributes()
        {
            var uniqAbilityAttributes = new Dictionary<SimpleAttributeType, SimpleAbilityAttribute>();
            TryAddToUniqueAbilityAttributes(_attributes, uniqAbilityAttributes);
            TryAddToUniqueAbilityAttributes(_secondaryAttributes, uniqAbilityAttributes);
            NumberOfAttributes = uniqAbilityAttributes.Count;
            return uniqAbilityAttributes.Values.ToArray();
        }

        /// <summary>
        /// Skips a null source and keeps the first attribute seen for each type, within one source
        /// as well.
        /// </summary>
        private void TryAddToUniqueAbilityAttributes(SimpleAbilityAttributes simpleAbilityAttributes, Dictionary<SimpleAttributeType, SimpleAbilityAttribute> uniqAbilityAttributes)
        {
            if (simpleAbilityAttributes == null)
            {
                return;
            }

            for (var i = 0; i < simpleAbilityAttributes.Attributes.Count; i++)
            {
                var attribute = simpleAbilityAttributes.Attributes[i];

                if (!uniqAbilityAttributes.ContainsKey(attribute.Type))
                {
                    uniqAbilityAttributes.Add(attribute.Type, attribute);
                }
            }
        }

        /// <summary>
        /// One entry per bound row up to the row count, with the type, current value and upgrade
        /// difference last computed by RefreshData.
        /// </summary>
        public List<ArmoryAbilityAttributeUpgradeData> GetAbilityAttributeUpgradeDatas()
        {
            var numberOfAttributesToEvaluate = NumberOfAttributes > _armoryAbilityAttributesPlaceHolder.Length ? _armoryAbilityAttributesPlaceHolder.Length : NumberOfAttributes;
            var upgradeDatas = new List<ArmoryAbilityAttributeUpgradeData>();

            for (var i = 0; i < numberOfAttributesToEvaluate; i++)
            {
                var upgradeData = new ArmoryAbilityAttributeUpgradeData
                {
                    Type = _armoryAbilityAttributesPlaceHolder[i].AttributeType,
                    CurrentValue = _armoryAbilityAttributesPlaceHolder[i].CurrentValue,
                    CurrentUpgradeValue = _armoryAbilityAttributesPlaceHolder[i].CurrentUpgradeValue
                };

                upgradeDatas.Add(upgradeData);
            }

            return upgradeDatas;
        }

        /// <summary>
        /// Clears only the prefab and attribute references; the row array and NumberOfAttributes
        /// stay.
        /// </summary>
        public void Dispose()
        {
            _displyedAbilityPrefab = null;
            _attributes = null;
            _secondaryAttributes = null;
        }
    }
}
