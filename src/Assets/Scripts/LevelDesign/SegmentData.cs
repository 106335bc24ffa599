using System.Collections.Generic;
using Assets.Scripts.LevelDesign;
using UnityEngine;

/// <summary>
/// This class holds the data for an individual segment, which is a collection of chunks. It also holds information
/// about whether or not monster pathfinding should be generated
/// </summary>
namespace Assets.Scripts.LevelDesign
{
    /// <summary>
    /// A segment's blocks: one for the monster, one for the army, the play blocks, and four
    /// boundary blocks.
    /// </summary>
    public class SegmentData : ScriptableObject
    {
        public int Difficulty;
        /// <summary>
        /// Controls whether monster pathfinding data is built for this segment.
        /// </summary>
        public bool ShouldGenerateGraph;
        public BlockData MonsterBlockData;
        public BlockData ArmyBlockData;
        public List<BlockData> BlockDataList;
        public BlockData BottomBoundsBlockData;
        public BlockData TopBoundsBlockData;
        public BlockData LeftBoundsBlockData;
        public BlockData RightBoundsBlockData;
    }
}
