/*
 * Supplies display names for abilities, unit types, chests and arenas. InternalInit merges the
 * three inspector lists into one dictionary keyed by the type value, running each name through
 * StringUtil.InsertCharacterBeforeCaps with a space. A lookup that misses applies the same call to
 * the key's ToString. Arena names come from a 1-based list, and levels beyond its end get "Class"
 * plus the level.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisplayNameManager : MonoSingleton<DisplayNameManager>
{

    [SerializeField]
    private List<AbilityNameContainer> _abilityNames;
    [SerializeField]
    private List<UnitTypeNameContainer> _unitNames;
    [SerializeField]
    private List<ChestTypeNameContainer> _chestNames;
    [SerializeField]
    private List<string> _arenaNames;

    /// <summary>
    /// Keyed by object so that entries from all three lists share one dictionary.
    /// </summary>
    private Dictionary<object, string> _bakedNames;

    #region  Public Methods

    public string GetAbilityName(Assets.Scripts.Types.AbilityType type)
    {
        return GetBakedName(type);
    }

    public string GetUnitName(Assets.Scripts.Units.UnitType type)
    {
        return GetBakedName(type);
    }

    public string GetChestName(Assets.Scripts.Networking.Meta.Types.ChestType type)
    {
        return GetBakedName(type);
    }

    public string GetArenaName(int arenaLevel)
    {
        // Levels are 1-based: 0 and below log an error and return an empty string.
        if (arenaLevel <= 0)
        {
            Debug.LogErrorFormat("Tried to get name for negative arena '{0}'.", arenaLevel);
            return string.Empty;
        }

        // E.g. with three names, level 3 returns _arenaNames[2] and level 4 returns the generated
        // name.
        if (arenaLevel > _arenaNames.Count)
        {
            return GetDefaultArenaName(arenaLevel);
        }
        return _arenaNames[arenaLevel - 1];
    }


    #endregion

    #region Private Methods

    private string GetDefaultArenaName(int arenaLevel)
    {
        return "Class " + arenaLevel;
    }

    private string GetBakedName(object key)
    {
        string bakedName;
        // _bakedNames is only built in InternalInit, so lookups depend on that having run.
        if (_bakedNames.TryGetValue(key, out bakedName))
        {
            return bakedName;
        }
       
        return StringUtil.InsertCharacterBeforeCaps(key.ToString(), " ");
    }

    #endregion

    #region Abstracts override

    protected override void InternalInit()
    {
        _bakedNames = new Dictionary<object, string>();
        BakeList<AbilityNameContainer, Assets.Scripts.Types.AbilityType>(_bakedNames, _abilityNames);
        BakeList<UnitTypeNameContainer, Assets.Scripts.Units.UnitType>(_bakedNames, _unitNames);
        BakeList<ChestTypeNameContainer, Assets.Scripts.Networking.Meta.Types.ChestType>(_bakedNames, _chestNames);
    }

    private static void BakeList<T, J>(Dictionary<object, string> bakedDictionary,
                                       List<T> list) where T : INameContainer<J>
    {
        foreach (var entry in list)
        {
            // Dictionary.Add throws on a duplicate key, so the same type listed twice stops the
            // baking.
            bakedDictionary.Add(entry.Type, StringUtil.InsertCharacterBeforeCaps(entry.Name, " "));
        }
    }

    protected override void InternalOnDestroy()
    {
    }
    #endregion

    #region Internal classes
    [System.Serializable]
    private class NameContainer<T> : INameContainer<T>
    {
        [SerializeField]
        private T _type;

        [SerializeField]
        private string _name;

        public T Type
        {
            get { return _type; }
        }

        public string Name
        {
            get { return _name; }
        }

        public void Set(T type, string name)
        {
            _type = type;
            _name = name;
        }
    }

    [System.Serializable]
    private class AbilityNameContainer : NameContainer<Assets.Scripts.Types.AbilityType>
    {
    }
    [System.Serializable]
    private class UnitTypeNameContainer : NameContainer<Assets.Scripts.Units.UnitType>
    {
    }
    [System.Serializable]
    private class ChestTypeNameContainer : NameContainer<Assets.Scripts.Networking.Meta.Types.ChestType>
    {
    }
    private interface INameContainer<T>
    {
        void Set(T type, string name);
        T Type { get; }
        string Name { get; }
    }

    #endregion

}
