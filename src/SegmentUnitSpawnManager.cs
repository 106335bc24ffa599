/*
 * Keeps army and monster spawn points in separate lists and answers spawn-position queries from
 * them. The army list is re-sorted by world x after each add or remove, while the monster list
 * keeps insertion order. Spawns of any other meta type are never stored. Both lists are created in
 * InternalInit, so adding or removing before it runs would hit null lists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Scripts.UnitSpawn;
using Assets.Scripts.Utils;
using Assets.Scripts.Units;
using Assets.Scripts.Types;

public class SegmentUnitSpawnManager : Assets.Scripts.Managers.BaseUnitSpawnManager
{ 
    private List<BaseUnitSpawn> _armyUnitSpawns;
    private List<BaseUnitSpawn> _monsterUnitSpawns;

    protected override void InternalInit()
    {
        _armyUnitSpawns = new List<BaseUnitSpawn>();
        _monsterUnitSpawns = new List<BaseUnitSpawn>();
    }

    protected override void InternalOnDestroy()
    {
    }

    public override void AddUnitSpawn(BaseUnitSpawn baseUnitSpawn)
    {
        if(baseUnitSpawn.UnitMetaType == UnitMetaType.Army)
        {
            _armyUnitSpawns.Add(baseUnitSpawn);
            // Sorting after every add means lookups scan army spawns from smallest x, e.g. spawns
            // added at x=5 then x=-2 end up as [-2, 5].
            ResortArmySpawns();
        }

        if (baseUnitSpawn.UnitMetaType == UnitMetaType.Monster)
        {
            _monsterUnitSpawns.Add(baseUnitSpawn);
        }
    }

    public override void RemoveUnitSpawn(BaseUnitSpawn baseUnitSpawn)
    {
        if (baseUnitSpawn.UnitMetaType == UnitMetaType.Army)
        {
            _armyUnitSpawns.Remove(baseUnitSpawn);
            ResortArmySpawns();
        }

        if (baseUnitSpawn.UnitMetaType == UnitMetaType.Monster)
        {
            _monsterUnitSpawns.Remove(baseUnitSpawn);
        }

        // Only removal forwards to the base class; AddUnitSpawn does not.
        base.RemoveUnitSpawn(baseUnitSpawn);
    }

    void ResortArmySpawns()
    {
        List<BaseUnitSpawn> armyUnitSpawns = _armyUnitSpawns.OrderBy(unitSpawn => unitSpawn.transform.position.x).ToList();
        _armyUnitSpawns = armyUnitSpawns;
    }

    public override Vector3 GetSpawnPosition(UnitType unitType, Vector3? predefinedPosition)
    {
        // A supplied position is returned as-is, without checking any spawn's availability.
        if(predefinedPosition != null)
        {
            return predefinedPosition.Value;
        }

        BaseUnitSpawn unitSpawn = GetUnitSpawn(unitType);

        if (unitSpawn != null)
        {
            return unitSpawn.GetSpawnPosition();
        }

        Debug.LogErrorFormat("No valid spawn position was found for: {0}", unitType);
        // Callers get the origin rather than null when no spawn is available, so only the logged
        // error shows the failure.
        return Vector3.zero;
    }

    public BaseUnitSpawn GetUnitSpawn(UnitType unitType)
    {
        List<BaseUnitSpawn> unitSpawns = unitType.IsUnitTypeMonster() ? _monsterUnitSpawns : _armyUnitSpawns;
        // Returns the first spawn in list order whose IsSpawnAvailable is true, or null when none
        // is or the list is empty.
        BaseUnitSpawn foundUnitSpawn = unitSpawns.FirstOrDefault(spawnPoint => spawnPoint.IsSpawnAvailable);
        return foundUnitSpawn;
    }

    public override Vector3 GetSpawnCenterPosition(UnitType unitType)
    {
        // Uses the first spawn regardless of availability, which for the army is the one with
        // smallest x.
        BaseUnitSpawn unitSpawn = unitType.IsUnitTypeMonster() ? _monsterUnitSpawns.FirstOrDefault() : _armyUnitSpawns.FirstOrDefault();

        if (unitSpawn == null)
        {
            Debug.LogErrorFormat("Failed to get center spawn position for {0}", unitType.IsUnitTypeMonster() ? "Monsters" : "Army");
            return Vector3.zero;
        }

        return unitSpawn.Center;
    }
}
