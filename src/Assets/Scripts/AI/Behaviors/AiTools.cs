using System.Collections.Generic;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Units;
using Assets.Scripts.Weapons;
using Assets.Scripts.Weapons.Utils;
using Pathfinding;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    /// <summary>
    /// What the bots' tasks ask about the battlefield: their nearest enemies, the monsters and
    /// minions they can see, and their parameters for an arena.
    /// </summary>
    public static class AiTools
    {
        /// <summary>
        /// The nearest detected enemy that is still alive, or null.
        /// </summary>
        public static UnitData FindNearestEnemy(List<UnitData> unitData)
        {
            return FindNearest(unitData, false);
        }

        /// <summary>
        /// The nearest detected enemy that is alive and a unit (not a building or prop), or null.
        /// </summary>
        public static UnitData FindNearestEnemyUnit(List<UnitData> unitData)
        {
            return FindNearest(unitData, true);
        }

        private static UnitData FindNearest(List<UnitData> unitData, bool unitsOnly)
        {
            UnitData nearest = null;
            foreach (var data in unitData)
            {
                if (data == null || !data.Unit || !data.Unit.IsAlive || unitsOnly && data.Unit.BaseUnit == null)
                {
                    continue;
                }
                if (nearest == null || data.Distance < nearest.Distance)
                {
                    nearest = data;
                }
            }
            return nearest;
        }

        /// <summary>
        /// The parameters of a bot of this unit type in this arena (arenas count from 1; arenas past
        /// the last configured one use the last), or null when the type has none.
        /// </summary>
        public static BotParameters GetBotParameters(UnitType unitType, int arena)
        {
            BotParameters[] parameters;
            var all = GlobalConfigManager.instance.BotParameters;
            if (all == null || !all.TryGetValue(unitType.ToString(), out parameters) || parameters == null || parameters.Length == 0)
            {
                return null;
            }
            return parameters[Mathf.Clamp(arena - 1, 0, parameters.Length - 1)];
        }

        /// <summary>
        /// How the ability in the slot is aimed: tapped on the ground, aimed for the player, cast
        /// where the unit faces (so aimed by moving), turned toward with the second stick (other
        /// weapons), or not aimed at all.
        /// </summary>
        public static AimingControls GetAimingControls(this BaseUnit unit, int abilityIndex)
        {
            var ability = unit.GetAbilityByIndex(abilityIndex);
            if (ability is ITappable)
            {
                return AimingControls.Tap;
            }
            if (ability.GetComponent<AutoAimComponent>() != null)
            {
                return AimingControls.AutoAim;
            }
            if (ability.GetComponent<PhysicsCastData>() != null)
            {
                return AimingControls.Movement;
            }
            return ability is BaseWeapon ? AimingControls.DualStick : AimingControls.NoAiming;
        }

        public static bool IsInRange(Vector3 from, Vector3 to, float range)
        {
            return Vector3.Distance(from, to) <= range;
        }

        /// <summary>
        /// The monsters, and their live minions, that are visible (or, with visible false, hidden).
        /// </summary>
        public static List<BaseUnit> GetAllMonstersAndMinions(List<BaseMonster> monsters, bool visible)
        {
            var units = GetAllMonsters(monsters, visible);
            foreach (var monster in monsters ?? new List<BaseMonster>())
            {
                foreach (var minion in monster.Minions)
                {
                    if (minion != null && minion.Damageable.IsAlive && minion.IsVisible == visible)
                    {
                        units.Add(minion);
                    }
                }
            }
            return units;
        }

        public static List<BaseUnit> GetAllMonsters(List<BaseMonster> monsters, bool visible)
        {
            var units = new List<BaseUnit>();
            foreach (var monster in monsters ?? new List<BaseMonster>())
            {
                if (monster != null && monster.IsVisible == visible)
                {
                    units.Add(monster);
                }
            }
            return units;
        }

        public static BaseMonster GetNearestMonster(Vector3 position, List<BaseMonster> monsters)
        {
            return (BaseMonster)GetNearest(position, GetAllMonsters(monsters, true));
        }

        public static BaseUnit GetNearestMonsterOrMinion(Vector3 position, List<BaseMonster> monsters)
        {
            return GetNearest(position, GetAllMonstersAndMinions(monsters, true));
        }

        private static BaseUnit GetNearest(Vector3 position, List<BaseUnit> units)
        {
            BaseUnit nearest = null;
            float nearestDistance = float.MaxValue;
            foreach (var unit in units)
            {
                float distance = Vector3.Distance(position, unit.transform.position);
                if (distance < nearestDistance)
                {
                    nearest = unit;
                    nearestDistance = distance;
                }
            }
            return nearest;
        }

        /// <summary>
        /// The walkable node of the graph nearest to the position.
        /// </summary>
        public static NNInfo GetNearestWalkable(GridGraph graph, Vector3 position)
        {
            return graph.GetNearestForce(position, NNConstraint.Default);
        }
    }
}
