/*
 * Holds ability metadata in a static cache and serves lookups by ability id or by unit type. The
 * data is loaded once, from the Resources text asset "Data/abilities", when the class is first
 * used, and is then deserialized and checked for duplicates. Each lookup scans the whole ability
 * list with LINQ.
 */
using UnityEngine;
using System;
using System.Linq;
using MideRel.Utils;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using Assets.Scripts.Units;

public static class DynamicAbilityMetadataManager
{
    static DynamicAbilityMetadataContainer _abilityMetadataContainer;

    static DynamicAbilityMetadataManager()
    {
        InitData();
    }

    private static void InitData()
    {
        // Resources.Load returns null for a missing asset, so reading .text would throw here and
        // the static constructor fails.
        string data = Resources.Load<TextAsset>("Data/abilities").text;
        _abilityMetadataContainer = JsonUtil.Deserialize<DynamicAbilityMetadataContainer>(data);
        ValidateAbilityMetaData();
    }

    private static void ValidateAbilityMetaData()
    {
        // Checks the unit types numbered 0 up to one less than the enum's member count, casting
        // each index to UnitType.
        var unitTypes = Enum.GetValues(typeof (UnitType)).Length;
        for (int unitTypeIndex = 0; unitTypeIndex < unitTypes; unitTypeIndex++)
        {
            var unitType = (UnitType)unitTypeIndex;
            var abilityMetaDatas = GetUnitDynamicAbilityMetadatas(unitType);

            // only need to validate units with more than one ability
            if (abilityMetaDatas == null || abilityMetaDatas.Length <= 1)
            {
                continue;
            }

            for (int abilityIndex = 0; abilityIndex < abilityMetaDatas.Length; abilityIndex++)
            {
                var ability = abilityMetaDatas[abilityIndex];
                // loop through all others and check for dupes
                for (int nextAbilityIndex = 0; nextAbilityIndex < abilityMetaDatas.Length; nextAbilityIndex++)
                {
                    if (abilityIndex == nextAbilityIndex)
                    {
                        continue;
                    }

                    var compareAbility = abilityMetaDatas[nextAbilityIndex];
                    // A duplicate means the same Slot and Index within one unit type; ids are not
                    // compared.
                    if (ability.Slot == compareAbility.Slot && ability.Index == compareAbility.Index)
                    {
                        Debug.LogError(String.Format("Found duplicate abilities! {0} and {1}", ability, compareAbility));
                    }
                }
            }
        }
    }

    public static DynamicAbilityMetadata GetDynamicAbilityMetadataById(AbilityType id)
    {
        // Returns the first match, or the type's default value when no entry has this id.
        return _abilityMetadataContainer.Abilities.FirstOrDefault(metadata => metadata.Id == id);
    }

    /// <summary>
    /// With no slot, returns every ability of the unit type; with a slot, only that slot's
    /// abilities. An empty array, not null, is returned when nothing matches.
    /// </summary>
    public static DynamicAbilityMetadata[] GetUnitDynamicAbilityMetadatas(UnitType unitType, byte? slot = null)
    {
        if (slot == null)
        {
            return _abilityMetadataContainer.Abilities.Where(metadata => metadata.UnitType == unitType).ToArray();
        }
        return _abilityMetadataContainer.Abilities.Where(metadata => metadata.UnitType == unitType && metadata.Slot == slot.Value).ToArray();
    }
}
