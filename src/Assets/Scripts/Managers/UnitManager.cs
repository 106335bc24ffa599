/*
 * Keeps static registries of live units, split into army, monster and minion lists plus a combined
 * list, along with a per-UnitType play counter. Units enter through RegisterUnit, which hooks
 * their Died event so that death removes them again. It also forwards each unit's visibility
 * changes through one shared event. Leaving the scene at build index 2 empties every list, drops
 * all subscribers of that event and zeroes the counters.
 */
using Assets.Scripts.Units;
using Assets.Scripts.Weapons;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Managers
{
	/// <summary>
	/// Manages all units in the game and provides methods for registering and unregistering units.
	/// </summary>

	public static class UnitManager
	{
		public static readonly List<BaseUnit> ArmyUnits = new List<BaseUnit>();
		public static readonly List<BaseUnit> MonsterUnits = new List<BaseUnit>();
		public static readonly List<BaseUnit> MinionUnits = new List<BaseUnit>();
		public static readonly List<BaseSpawnable> Spawnables = new List<BaseSpawnable>();
		public static readonly List<BaseUnit> AllUnits = new List<BaseUnit>();

		/// <summary>
		/// Pre-filled with every UnitType at zero in the static constructor, so the increment never
		/// meets a missing defined key.
		/// </summary>
		public static readonly Dictionary<UnitType, int> RoundUnitPlayCounterDictionary = new Dictionary<UnitType, int>();

		public static event Action<BaseUnit, bool> UnitVisibilityChanged;

		static UnitManager()
		{
			SceneManager.activeSceneChanged += OnActiveSceneChanged;

			var values = Enum.GetValues(typeof(UnitType));

			foreach (UnitType value in values)
			{
				RoundUnitPlayCounterDictionary.Add(value, 0);
			}
		}

		static void OnActiveSceneChanged(Scene previousScene, Scene scene)
		{
			// Other scene transitions leave the registries and counters untouched.
			if (previousScene.buildIndex == 2)
			{
				UnitVisibilityChanged = null;
				ArmyUnits.Clear();
				MonsterUnits.Clear();
				MinionUnits.Clear();
				Spawnables.Clear();
				AllUnits.Clear();

				ClearUnitPlayCounterDictionary();
			}
		}

		public static void RegisterUnit(BaseUnit unit)
		{
			// Only registration guards against null; RemoveUnit dereferences its argument
			// directly.
			if (unit == null) return;

			if (unit.IsMonster)
			{
				MonsterUnits.Add(unit);
				unit.Damageable.Died += damageable =>
				{
					MonsterUnits.Remove(unit);
				};
			}
			else if (unit.IsArmy)
			{
				ArmyUnits.Add(unit);
				unit.Damageable.Died += damageable =>
				{
					ArmyUnits.Remove(unit);
				};
			}
			else if (unit.IsMinion)
			{
				MinionUnits.Add(unit);
				unit.Damageable.Died += damageable =>
				{
					MinionUnits.Remove(unit);
				};
			}
			else
			{
				// A unit of unknown type is still added to AllUnits and still gets the death and
				// visibility hooks below.
				Debug.LogWarning($"Registered unit with unknown type! {unit}");
			}

			AllUnits.Add(unit);

			// Death runs both the type-specific handler above and RemoveUnit, so the unit is
			// removed from its list twice; List.Remove simply returns false the second time.
			// RemoveUnit also records where a monster died.
			unit.Damageable.Died += damageable =>
			{
				RemoveUnit(unit);
			};

			unit.UnitVisibilityChanged += OnUnitVisibilityChanged;
		}

		public static void RemoveUnit(BaseUnit unit)
		{
			if (unit.IsMonster)
			{
				MonsterSpawnManager.LastMonsterDiedPosition = unit.transform.position;
				MonsterUnits.Remove(unit);
			}
			else if (unit.IsArmy)
			{
				ArmyUnits.Remove(unit);
			}
			else if (unit.IsMinion)
			{
				MinionUnits.Remove(unit);
			}

			AllUnits.Remove(unit);
		}

		public static void RegisterSpawnable(BaseSpawnable spawnable)
		{
			Spawnables.Add(spawnable);
		}

		public static void RemoveSpawnable(BaseSpawnable spawnable)
		{
			Spawnables.Remove(spawnable);
		}

		/// <summary>
		/// Works on every BaseUnit object found in the scene rather than on the registries, so
		/// units that were never registered are included too.
		/// </summary>
		public static void DestroyAllUnits(bool armyOnly = false, bool kill = false)
		{
			Debug.Log("Destroying all units");

			var allUnits = UnityEngine.Object.FindObjectsOfType<BaseUnit>();

			foreach (var unit in allUnits)
			{
				// If we're in army only mode, skip over non-army units.
				if (armyOnly && !unit.IsArmy) continue;

				if (kill)
				{
					// Killing goes through the damage path, which raises Died and so removes the
					// unit from the registries.
					unit.Damageable.Kill(false);
				}
				else
				{
					// At this stage, we stop the player from controlling the unit, and then destroy it.
					if (unit.PlayerController != null) unit.PlayerController.Unit = null;
					NetworkServer.Destroy(unit.gameObject);
				}

			}

		}

		static void OnUnitVisibilityChanged(BaseUnit baseUnit, bool isVisible)
		{
			UnitVisibilityChanged.SafeInvoke(baseUnit, isVisible);
		}

		public static void IncrementUnitPlayerCounter(UnitType unitType)
		{
			// An integer cast outside the enum's defined values has no entry and throws
			// KeyNotFoundException.
			RoundUnitPlayCounterDictionary[unitType]++;
		}

		public static void ClearUnitPlayCounterDictionary()
		{
			// The keys are copied first because assigning through the indexer while enumerating
			// Keys would invalidate the enumerator.
			var keys = RoundUnitPlayCounterDictionary.Keys.ToList();

			foreach (var key in keys)
			{
				RoundUnitPlayCounterDictionary[key] = 0;
			}
		}
	}
}
