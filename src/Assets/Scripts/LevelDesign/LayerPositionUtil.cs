/*
 * Maps a layer to a fixed height. Terrain sits at 0, Buildings sit just above the sidewalk bevel,
 * and Unrestricted takes whatever height the selected-cell parameters currently hold.
 */
using System;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.LevelDesign.Terrain;
using Assets.Scripts.Types;

namespace Assets.Scripts.LevelDesign
{
    public static class LayerPositionUtil
    {
        #region PrivateFields

        /// <summary>
        /// Small lift above the bevel; with a bevel offset of 0.2 a building sits at 0.21.
        /// </summary>
        private const float Y_OFFSET = 0.01f;

        #endregion

        #region PublicMethods

        public static float GetYPosition(LayerType layerType)
        {
            switch (layerType)
            {
                case LayerType.Terrain:
                    return 0;
                case LayerType.Buildings:
                    // If no Sidewalk parameters asset was loaded, the lookup returns null and this
                    // line throws NullReferenceException.
                    return GlobalTerrainParametersManager.GetTerrainParametersWithType(TerrainType.Sidewalk).BevelOffsetAmount + Y_OFFSET;
                case LayerType.Unrestricted:
                    return SelectedCellParameters.PositionY;
                default: throw new ArgumentOutOfRangeException("Provided layerType is OutOfRange", layerType, null);
            }
        }

        #endregion
    }
}
