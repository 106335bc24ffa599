/*
 * Holds the terrain type and layer of the terrain piece being edited. The push method copies them
 * from a CobraTerrainData, and the reset method sets Sidewalk on the Terrain layer.
 */
using Assets.Scripts.Types;

namespace Assets.Scripts.LevelDesign
{
    public static class SelectedTerrainParameters
    {
        #region PublicFields

        public static TerrainType Type;
        public static LayerType Layer;

        #endregion

        #region PublicMethods

        public static void PushParametersFromOtherTerrainData(CobraTerrainData terrainData)
        {
            Layer = terrainData.Layer;
            Type = terrainData.Type;
        }

        public static void ResetTerrainParameters()
        {
            Layer = LayerType.Terrain;
            Type = TerrainType.Sidewalk;
        }

        #endregion
    }
}
