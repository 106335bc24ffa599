/*
 * ScriptableObject asset for one level block: its category, name, width and depth, difficulty, and
 * arrays of cell and terrain data; also an empty edit-mode MonoBehaviour.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    public class BlockData : ScriptableObject
    {
        public BlockType Type;
        public string Name;
        public uint Width;
        public uint Depth;
        public uint Difficulty;
        public CellData[] CellDataArray;
        public CobraTerrainData[] TerrainDataArray;

        public enum  BlockType
        {
            Monster,
            Army,
            City,
            Bounds
        }
    }
    [ExecuteInEditMode]
    public class BlockDataDummy : MonoBehaviour
    {

    }
}
