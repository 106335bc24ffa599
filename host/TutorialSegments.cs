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
        /// <summary>Width of the objective points' block, in the blocks' units (ten to a world unit).</summary>
        private const uint TutorialObjectiveBlockWidth = 200;
        private const uint TutorialObjectiveBlockDepth = 200;

        /// <summary>
        /// Points per phase, numbered on across the segments so that ObjectivePointsManager (which lives as long
        /// as scene 5 and counts the points reached) finds the next phase's first point next. An army player
        /// passes a point going to lower x, a monster going to higher x, so each point's x follows who reaches it.
        /// </summary>
        private static readonly bool[][] TutorialObjectivePointsByArmy =
        {
            new[] { true, true },   // Game Phase 1: the soldier's waypoint, then the one while firing
            new[] { true, false },  // Game Phase 2: the helicopter's waypoint, then the dummy monster's
            new[] { true, false },  // Game Phase 3: the waypoint by the mini-map, then the monster's walk
            new[] { false, false }  // Game Phase 4: the monster player's waypoint, then the buildings' one
        };

        private static void RegisterTutorialSegments()
        {
            RegisterTutorialObjectivePointCell();
            SegmentData baseSegment = Resources.LoadAll<SegmentData>("Segments")
                .FirstOrDefault(segment => !segment.name.StartsWith("Tutorial_"));

            ushort index = 0;
            for (int phase = 0; phase < TutorialObjectivePointsByArmy.Length; phase++)
            {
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
                    segment.BlockDataList.AddRange(baseSegment.BlockDataList);
                    segment.TopBoundsBlockData = baseSegment.TopBoundsBlockData;
                    segment.BottomBoundsBlockData = baseSegment.BottomBoundsBlockData;
                    segment.LeftBoundsBlockData = baseSegment.LeftBoundsBlockData;
                    segment.RightBoundsBlockData = baseSegment.RightBoundsBlockData;
                }

                var block = ScriptableObject.CreateInstance<BlockData>();
                block.name = block.Name = segment.name + "_Objectives";
                block.Type = BlockData.BlockType.City;
                block.Width = TutorialObjectiveBlockWidth;
                block.Depth = TutorialObjectiveBlockDepth;
                block.TerrainDataArray = new CobraTerrainData[0];
                var cells = new List<CellData>();
                bool[] byArmy = TutorialObjectivePointsByArmy[phase];
                for (int i = 0; i < byArmy.Length; i++)
                {
                    // A quarter of the block apart: the army meets the higher x first, a monster the lower one.
                    float quarter = TutorialObjectiveBlockWidth * 0.1f / 4f;
                    float x = byArmy[i] ? quarter * (1 - 2 * i) : quarter * (2 * i - 1);
                    var cell = new CellData { CellLayout = CellLayout.Single, LayerType = LayerType.Unrestricted, SortedIndex = index++ };
                    cell.SetType(CellType.ObjectivePoint);
                    cell.SetLocalPosition(new Vector3(x, 0f, 0f));
                    cell.SetLocalScale(new Vector3(10f, 10f, TutorialObjectiveBlockDepth));
                    cells.Add(cell);
                }
                block.CellDataArray = cells.ToArray();
                // Army waypoints lie on the army's side of the city, a monster's on the monster's side.
                if (byArmy[0])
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
