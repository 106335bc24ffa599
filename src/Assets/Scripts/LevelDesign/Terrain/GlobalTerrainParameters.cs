/*
 * Loads the per-terrain-type parameter assets (bevel size, bevel offset, cross amount) from
 * Resources and serves them by type. The load runs once, in the static constructor, the first time
 * GlobalTerrainParametersManager is used. Rift and Slow count as legacy and get no entry. Looking
 * up a legacy type, or a type whose asset is missing, returns null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.LevelDesign.Terrain
{
    public class GlobalTerrainParameters : ScriptableObject
    {
        public float BevelOutSizeAmount;
        public float BevelOffsetAmount;
        public float CrossAmount;
    }
    
    public static class GlobalTerrainParametersManager
    {
        #region PrivateFields

        private static readonly Dictionary<TerrainType, GlobalTerrainParameters> _globalTerrainParametersList;

        private const string TERRAIN_PARAMETERS_FOLDER_PATH = "Assets/Resources/Terrain/GlobalParameters/{0}.asset";

        /// <summary>
        /// Formatted with the enum name; TerrainType.Park gives the Resources path
        /// Terrain/GlobalParameters/Park.
        /// </summary>
        private const string TERRAIN_PARAMETERS_RESOURCES_PATH = "Terrain/GlobalParameters/{0}"; 

        #endregion

        static GlobalTerrainParametersManager()
        {
            _globalTerrainParametersList = new Dictionary<TerrainType, GlobalTerrainParameters>();
            
            foreach (TerrainType terrainType in Enum.GetValues(typeof(TerrainType)))
            {
                if (IsLegacyTerrainType(terrainType))
                {
                    continue;
                }
                // Resources.Load returns null when no asset exists at the path, and that null is
                // stored under the type.
                var globalTerrainParameters = InternalGetTerrainParametersWithType(terrainType);
                _globalTerrainParametersList.Add(terrainType, globalTerrainParameters);
            }
        }

        #region PrivateMethods

        private static GlobalTerrainParameters InternalGetTerrainParametersWithType(TerrainType type)
        {
            var path = string.Format(TERRAIN_PARAMETERS_RESOURCES_PATH, type);
            var asset = Resources.Load<GlobalTerrainParameters>(path);

            return asset;
        }

        #endregion

        #region PublicMethods

        public static GlobalTerrainParameters GetTerrainParametersWithType(TerrainType type)
        {
            // Returns null for types with no key, which are only the legacy types skipped in the
            // constructor.
            return !_globalTerrainParametersList.ContainsKey(type) ? null : _globalTerrainParametersList[type];
        }

        public static bool IsLegacyTerrainType(TerrainType terrainType)
        {
            return terrainType == TerrainType.Rift || terrainType == TerrainType.Slow;
        }
        #endregion
    }
}
