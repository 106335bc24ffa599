// The host's part of the engine: the tutorial's segments as the level assets held them. Each
// Tutorial_Segment_N (the names TutorialFlowManager.GetTutorialSegment gives) is laid like the game's own
// segment, with one more city block that holds the phase's objective points, and the objective point cell
// prefab they are made from. Art is left blank.
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.Types;
using Assets.Scripts.World;
using UnityEngine;

namespace Host
{
    public static partial class HostScenes
    {
        /// <summary>
        /// Each phase's objective points, numbered on across the segments so that ObjectivePointsManager (which lives
        /// as long as scene 5 and drops the points reached or gone) finds the next phase's first point next: who reaches the
        /// point (an army player passes it going to lower x, a monster going to higher x) and its x in the points'
        /// block, in world units from the block's centre.
        /// </summary>
        private static readonly (bool ByArmy, float X)[][] TutorialObjectivePoints =
        {
            new[] { (true, 2f), (true, -2f) },   // Game Phase 1: the soldier's waypoint, then the one while firing
            new[] { (true, 2f), (false, -4f) },  // Game Phase 2: the helicopter's waypoint, then the dummy monster's
            new[] { (true, 5f), (false, 5f) },   // Game Phase 3: the waypoint by the mini-map, then the monster's walk
            new[] { (false, -5f), (false, 62f) }  // Game Phase 4: the monster player's waypoint, then the buildings' one by the turret (past the army's spawn, where the army is fought)
        };

        /// <summary>
        /// The first two phases are training grounds: no city, the dummy monster's spawn points at the monster
        /// block's city edge, the army's spawn area at the army block's city edge and a narrow block of points
        /// between them (the soldier's gun reaches the monster from the second point). The later ones are the
        /// game's own segment with the points' block added on the side of who reaches them.
        /// </summary>
        private const int TutorialTrainingPhases = 2;

        private static void RegisterTutorialSegments()
        {
            RegisterTutorialObjectivePointCell();
            SegmentData baseSegment = Resources.LoadAll<SegmentData>("Segments")
                .FirstOrDefault(segment => !segment.name.StartsWith("Tutorial_"));

            ushort index = 0;
            for (int phase = 0; phase < TutorialObjectivePoints.Length; phase++)
            {
                bool training = phase < TutorialTrainingPhases;
                var segment = ScriptableObject.CreateInstance<SegmentData>();
                segment.name = "Tutorial_Segment_" + (phase + 1);
                // No difficulty the match asks for, so only the tutorial spawns these by name.
                segment.Difficulty = -1;
                segment.BlockDataList = new List<BlockData>();
                if (baseSegment != null)
                {
                    segment.ShouldGenerateGraph = baseSegment.ShouldGenerateGraph;
                    segment.MonsterBlockData = baseSegment.MonsterBlockData;
                    segment.ArmyBlockData = baseSegment.ArmyBlockData;
                    if (!training)
                    {
                        segment.BlockDataList.AddRange(baseSegment.BlockDataList);
                    }
                    segment.TopBoundsBlockData = baseSegment.TopBoundsBlockData;
                    segment.BottomBoundsBlockData = baseSegment.BottomBoundsBlockData;
                    segment.LeftBoundsBlockData = baseSegment.LeftBoundsBlockData;
                    segment.RightBoundsBlockData = baseSegment.RightBoundsBlockData;
                }
                if (training)
                {
                    segment.MonsterBlockData = TutorialBlock(segment.name + "_Monster", BlockData.BlockType.Monster, 300,
                        TutorialCell(CellType.MonsterSpawnPoint, 10f, -3f, 10f), TutorialCell(CellType.MonsterSpawnPoint, 10f, 3f, 10f),
                        TutorialCell(CellType.Portal, -6f, 0f, 10f));
                    segment.ArmyBlockData = TutorialBlock(segment.name + "_Army", BlockData.BlockType.Army, 300,
                        TutorialCell(CellType.ArmySpawnArea, -10f, 0f, 10f), TutorialCell(CellType.Defense, 10f, 0f, 10f));
                }

                var cells = new List<CellData>();
                foreach ((bool byArmy, float x) in TutorialObjectivePoints[phase])
                {
                    CellData cell = TutorialCell(CellType.ObjectivePoint, x, 0f, 10f);
                    cell.SetLocalScale(new Vector3(10f, 10f, 200f));
                    cell.SortedIndex = index++;
                    cells.Add(cell);
                }
                BlockData block = TutorialBlock(segment.name + "_Objectives", BlockData.BlockType.City, training ? 100u : 200u, cells.ToArray());
                // Army waypoints lie on the army's side of the city, a monster's on the monster's side.
                if (TutorialObjectivePoints[phase][0].ByArmy)
                {
                    segment.BlockDataList.Add(block);
                }
                else
                {
                    segment.BlockDataList.Insert(0, block);
                }
                Resources.Register("Segments/" + segment.name, segment);
            }
        }

        /// <summary>A block of the tutorial's level, as deep as the game's own blocks (in tenths of a world unit).</summary>
        private static BlockData TutorialBlock(string name, BlockData.BlockType type, uint width, params CellData[] cells)
        {
            var block = ScriptableObject.CreateInstance<BlockData>();
            block.name = block.Name = name;
            block.Type = type;
            block.Width = width;
            block.Depth = 300;
            block.TerrainDataArray = new CobraTerrainData[0];
            block.CellDataArray = cells;
            return block;
        }

        private static CellData TutorialCell(CellType type, float x, float z, float size)
        {
            var cell = new CellData { CellLayout = CellLayout.Single, LayerType = LayerType.Unrestricted };
            cell.SetType(type);
            cell.SetLocalPosition(new Vector3(x, 0f, z));
            cell.SetLocalScale(new Vector3(size, size, size));
            return cell;
        }

        /// <summary>
        /// The objective point cell: an inactive marker with its visuals, found by its cell type among the
        /// "Cells" prefabs (the game's own one is kept if it registered one).
        /// </summary>
        private static void RegisterTutorialObjectivePointCell()
        {
            if (Resources.LoadAll<Cell>("Cells").Any(cell => cell.Type == CellType.ObjectivePoint))
            {
                return;
            }

            var prefab = new GameObject("ObjectivePoint");
            prefab.layer = Layers.ObjectivePoint;
            TutorialController.SetField(prefab.AddComponent<Cell>(), "_type", CellType.ObjectivePoint);
            var visuals = new GameObject("Visuals");
            visuals.transform.SetParent(prefab.transform, false);
            TutorialController.SetField(prefab.AddComponent<ObjectivePoint>(), "_visualContainer", visuals);
            prefab.AddComponent<BoxCollider>().isTrigger = true;
            Resources.Register("Cells/ObjectivePoint", prefab);
        }
    }
}
