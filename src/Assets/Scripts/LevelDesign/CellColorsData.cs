/*
 * Serializable pairs of cell type and colour, kept in two lists inside a ScriptableObject asset,
 * one list for buildings and one for cells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    [Serializable]
    public class CellColorData
    {
        public CellType Type;
        public Color32 Color;
    }

    public class CellColors : ScriptableObject
    {
        public List<CellColorData> BuildingColorsData;
        public List<CellColorData> CellColorsData;
    }
}
