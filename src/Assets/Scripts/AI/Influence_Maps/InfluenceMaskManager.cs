using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Managers;
using Pathfinding;
using UnityEngine;

namespace Assets.Scripts.AI.Influence_Maps
{
    /// <summary>
    /// Builds the masks the bots' influence maps are shaped with, one value per node of a graph.
    /// Position masks draw toward their targets: optimal at a target, falling with the distance
    /// counted in nodes. Range masks keep the nodes within a weapon's range of the visible monsters
    /// and their minions, valued highest at the edge of the range; the reversed ones keep the
    /// nodes out of every such range. Ground masks skip unwalkable nodes, aerial ones do not.
    /// </summary>
    public class InfluenceMaskManager : MonoSingleton<InfluenceMaskManager>
    {
        public AstarInfluenceMask GetRangeMask(GridGraph graph, float optimalInfluence, float range)
        {
            return RangeMask(graph, optimalInfluence, range, false, false, false);
        }

        public AstarInfluenceMask GetRangeReversedMask(GridGraph graph, float optimalInfluence, float range)
        {
            return RangeMask(graph, optimalInfluence, range, false, true, false);
        }

        public AstarInfluenceMask GetAerialRangeMask(GridGraph graph, float optimalInfluence, float range)
        {
            return RangeMask(graph, optimalInfluence, range, true, false, false);
        }

        public AstarInfluenceMask GetAerialRangeReversedMask(GridGraph graph, float optimalInfluence, float range)
        {
            return RangeMask(graph, optimalInfluence, range, true, true, false);
        }

        /// <summary>
        /// The range mask, weighted toward wounded monsters and toward nodes in line with a monster
        /// on the x axis.
        /// </summary>
        public AstarInfluenceMask GetRangeOffsetByHpAndXMask(GridGraph graph, float optimalInfluence, float range)
        {
            return RangeMask(graph, optimalInfluence, range, false, false, true);
        }

        public AstarInfluenceMask GetAerialRangeOffsetByHpAndXMask(GridGraph graph, float optimalInfluence, float range)
        {
            return RangeMask(graph, optimalInfluence, range, true, false, true);
        }

        /// <summary>
        /// Nodes from which a straight walkable line of at most rangeInNodes nodes reaches a
        /// monster's node.
        /// </summary>
        public AstarInfluenceMask GetLineOfFireMask(GridGraph graph, float optimalInfluence, int rangeInNodes)
        {
            var mask = new AstarInfluenceMask(graph.width, graph.depth);
            foreach (var monster in Monsters())
            {
                var start = (GridNode)graph.GetNearestForce(monster.transform.position, null).node;
                int x0 = start.NodeInGridIndex % graph.width, z0 = start.NodeInGridIndex / graph.width;
                foreach (var step in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
                {
                    for (int i = 1; i <= rangeInNodes; i++)
                    {
                        int x = x0 + step.Item1 * i, z = z0 + step.Item2 * i;
                        if (x < 0 || x >= graph.width || z < 0 || z >= graph.depth || !graph.nodes[z * graph.width + x].Walkable)
                        {
                            break;
                        }
                        mask.CombineTileValue(x, z, optimalInfluence, false);
                    }
                }
            }
            mask.Flush();
            return mask;
        }

        /// <summary>
        /// A value between 0 and optimal for each walkable node, the same for the same seed.
        /// </summary>
        public AstarInfluenceMask GetNoiseMask(GridGraph graph, float optimalInfluence, int seed)
        {
            var random = new System.Random(seed);
            return BuildMask(graph, false, node => optimalInfluence * (float)random.NextDouble());
        }

        public AstarInfluenceMask GetArmyUnitsPositionMask(GridGraph graph, float optimalInfluence)
        {
            return PositionMask(graph, optimalInfluence, ArmyUnits().Select(unit => unit.transform.position));
        }

        public AstarInfluenceMask GetHealthBuildingsPositionMask(GridGraph graph, float optimalInfluence)
        {
            return PositionMask(graph, optimalInfluence, BuildingManager.Instance.HealthBuildings.Select(building => building.transform.position));
        }

        public AstarInfluenceMask GetDefensePointPositionMask(GridGraph graph, float optimalInfluence)
        {
            return PositionMask(graph, optimalInfluence, BuildingManager.Instance.DefensePoints.Select(building => building.transform.position));
        }

        public AstarInfluenceMask GetCapturePointPositionMask(GridGraph graph, float optimalInfluence)
        {
            return PositionMask(graph, optimalInfluence, FindObjectsOfType<CapturePoint>().Select(point => point.transform.position));
        }

        public AstarInfluenceMask GetHumveePositionMask(GridGraph graph, float optimalInfluence)
        {
            return PositionMask(graph, optimalInfluence, FindObjectsOfType<Humvee>().Where(humvee => humvee.Damageable.IsAlive).Select(humvee => humvee.transform.position));
        }

        public AstarInfluenceMask GetMonsterPositionMask(GridGraph graph, float optimalInfluence)
        {
            return PositionMask(graph, optimalInfluence, Monsters().Select(monster => monster.transform.position));
        }

        /// <summary>
        /// The monster position mask, drawing harder toward wounded monsters.
        /// </summary>
        public AstarInfluenceMask GetMonsterPositionOffsetByHpMask(GridGraph graph, float optimalInfluence)
        {
            var monsters = Monsters();
            return BuildMask(graph, false, node => monsters.Count == 0 ? 0f : monsters.Max(monster =>
                optimalInfluence * WoundWeight(monster) / (1f + GroundDistance(node.position, monster.transform.position) / graph.nodeSize)));
        }

        /// <summary>
        /// The walkable nodes within groundUnitSize of a ground army unit.
        /// </summary>
        public AstarInfluenceMask GetGroundArmyUnitsRangeMask(GridGraph graph, float optimalInfluence, float groundUnitSize)
        {
            var units = ArmyUnits().Where(unit => !unit.IsAirUnit).ToList();
            return BuildMask(graph, false, node => units.Any(unit => GroundDistance(node.position, unit.transform.position) <= groundUnitSize) ? optimalInfluence : 0f);
        }

        public AstarInfluenceMask GetUnwalkableMask(GridGraph graph, float optimalInfluence)
        {
            return BuildMask(graph, true, node => node.Walkable ? 0f : optimalInfluence);
        }

        /// <summary>
        /// Walkable nodes valued by how close they lie to the defense point on the x axis.
        /// </summary>
        public AstarInfluenceMask GetDistanceOnXAxisMask(GridGraph graph, float optimalInfluence)
        {
            var defensePoints = BuildingManager.Instance.DefensePoints;
            float length = graph.width * graph.nodeSize;
            return BuildMask(graph, false, node => defensePoints.Count == 0 ? 0f :
                optimalInfluence * Mathf.Clamp01(1f - Mathf.Abs(node.position.x - defensePoints[0].transform.position.x) / length));
        }

        private static AstarInfluenceMask RangeMask(GridGraph graph, float optimalInfluence, float range, bool aerial, bool reversed, bool offsetByHpAndX)
        {
            var monsters = Monsters();
            return BuildMask(graph, aerial, node =>
            {
                float best = 0f;
                foreach (var monster in monsters)
                {
                    float distance = GroundDistance(node.position, monster.transform.position);
                    if (distance > range)
                    {
                        continue;
                    }
                    if (reversed)
                    {
                        return 0f;
                    }
                    float value = optimalInfluence * distance / range;
                    if (offsetByHpAndX)
                    {
                        value *= WoundWeight(monster) * (1f - Mathf.Abs(node.position.x - monster.transform.position.x) / range);
                    }
                    best = Mathf.Max(best, value);
                }
                return reversed ? optimalInfluence : best;
            });
        }

        private static AstarInfluenceMask PositionMask(GridGraph graph, float optimalInfluence, IEnumerable<Vector3> targets)
        {
            var positions = targets.ToList();
            return BuildMask(graph, false, node => positions.Count == 0 ? 0f :
                optimalInfluence / (1f + positions.Min(position => GroundDistance(node.position, position)) / graph.nodeSize));
        }

        /// <summary>
        /// Writes each node's value (walkable nodes only unless includeUnwalkable) and publishes the
        /// mask.
        /// </summary>
        private static AstarInfluenceMask BuildMask(GridGraph graph, bool includeUnwalkable, Func<GridNode, float> value)
        {
            var mask = new AstarInfluenceMask(graph.width, graph.depth);
            foreach (var node in graph.nodes)
            {
                if (includeUnwalkable || node.Walkable)
                {
                    mask.CombineTileValue(node.NodeInGridIndex % graph.width, node.NodeInGridIndex / graph.width, value(node), false);
                }
            }
            mask.Flush();
            return mask;
        }

        /// <summary>
        /// 1 for a monster about to die, 0.5 for one at full health.
        /// </summary>
        private static float WoundWeight(BaseUnit monster)
        {
            return 1f - monster.Damageable.LifeRatio / 2f;
        }

        private static float GroundDistance(Vector3 a, Vector3 b)
        {
            a.y = b.y;
            return Vector3.Distance(a, b);
        }

        private static List<BaseUnit> Monsters()
        {
            return AiTools.GetAllMonstersAndMinions(MonsterSpawnManager.Instance.GetDeadOrAliveMonsters(true), true);
        }

        private static IEnumerable<BaseUnit> ArmyUnits()
        {
            return FindObjectsOfType<BaseUnit>().Where(unit => unit.IsArmy && unit.Damageable.IsAlive);
        }
    }
}
