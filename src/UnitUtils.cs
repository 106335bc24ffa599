/*
 * Provides radius queries over UnitManager's unit lists, filtered by type or by monsters that are
 * not burrowed.
 */
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Units;

public static class UnitUtils
{
	/// <summary>
	/// Holds only Bruiser and Crawler; DummyMonster, which IsUnitTypeMonster counts, is absent.
	/// </summary>
	public static readonly List<UnitType> MonsterUnitTypes = new List<UnitType>
	{
		UnitType.Bruiser,
		UnitType.Crawler
	};

	public static List<BaseUnit> GetUnitsOfTypeInRadius(UnityEngine.Vector3 centerPoint, float radius, List<UnitType> unitTypes)
	{
		// Distance is a full 3D length, height included, and the bound is inclusive.
		return UnitManager.AllUnits.FindAll(unit => unitTypes.Contains(unit.Type) && (unit.transform.position - centerPoint).magnitude <= radius);
	}

	public static List<BaseUnit> GetMonstersInRadius(UnityEngine.Vector3 centerPoint, float radius)
	{
		// Null entries are skipped, and the burrow check relies on every remaining entry being a
		// BaseMonster.
		return UnitManager.MonsterUnits.FindAll(unit => unit != null && (unit.transform.position - centerPoint).magnitude <= radius && !(unit as BaseMonster).IsBurrowed);
	}
}
