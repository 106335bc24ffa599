/*
 * Sorts UnitType values into overlapping groups (army, air, minion, monster, mobile, mounted,
 * tutorial, mechanical, stompable, static) through extension methods. Each method is a fixed
 * comparison against enum members, so a new UnitType must be placed by hand in every list it
 * belongs to. A serializable type-and-scale pair is also defined here for per-type scale tables.
 */
using System;
using Assets.Scripts.Units;

namespace Assets.Scripts.Utils
{
	public static class UnitTypeExtensions
	{
		/// <summary>
		/// Army means neither minion nor monster, so any other type counts, including DummySoldier
		/// and DummyHelicopter.
		/// </summary>
		public static bool IsArmyUnitType(this UnitType unitType)
		{
			return !IsUnitTypeMinion(unitType) && !IsUnitTypeMonster(unitType);
		}

		public static bool IsAirUnitType(this UnitType unitType)
		{
			return unitType == UnitType.JetFighter || unitType == UnitType.Helicopter || unitType == UnitType.DummyHelicopter;
		}

		public static bool IsUnitTypeMinion(this UnitType unitType)
		{
			return unitType == UnitType.BugMinion;
		}

		public static bool IsUnitTypeMonster(this UnitType unitType)
		{
			return unitType == UnitType.Bruiser || unitType == UnitType.Crawler || unitType == UnitType.DummyMonster;
		}

		/// <summary>
		/// Only Artillery is treated as immobile; GatlingTurretGunner returns true here even though
		/// IsStaticUnit also lists it.
		/// </summary>
		public static bool IsMobileUnitType(this UnitType unitType)
		{
			return unitType != UnitType.Artillery;
		}

		public static bool IsMountedUnitType(this UnitType unitType)
		{
			return unitType == UnitType.GatlingTurretGunner || unitType == UnitType.HumveeGunner;	
		}

		public static bool IsTutorialUnitType(this UnitType unitType)
		{
			return unitType == UnitType.DummyMonster || unitType == UnitType.DummySoldier || unitType == UnitType.DummyHelicopter;
		}

		public static bool IsMechanicalUnitType(this UnitType unitType)
		{
			return unitType == UnitType.Artillery || unitType == UnitType.Helicopter || 
				   unitType == UnitType.Humvee || unitType == UnitType.JetFighter || 
				   unitType == UnitType.Mech || unitType == UnitType.DummyHelicopter;
		}

		public static bool CanBeSteppedOnByMonster(this UnitType unitType)
		{
			return unitType == UnitType.Soldier || unitType == UnitType.Engineer || 
				   unitType == UnitType.Medic || unitType == UnitType.RpgSoldier || 
				   unitType == UnitType.DummySoldier;
		}

		public static bool IsStaticUnit(this UnitType unitType)
		{
			return unitType == UnitType.GatlingTurretGunner || unitType == UnitType.Artillery;
		}
	}

	/// <summary>
	/// Serializable so Unity can store and edit lists of these pairs.
	/// </summary>
	[Serializable]
	public class UnitTypeScale
	{
		public UnitType UnitType;
		public float Scale;
	}
}
