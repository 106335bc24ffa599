/*
 * Serializable record of one terrain piece: name, type, pose, layer, shared mesh data and logic
 * component. Its SpawnAuthorityType property decides from the terrain type where the piece is
 * spawned. Sidewalk and Park spawn only on clients, while Rift and Slow spawn on both server and
 * client.
 */
using System;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.LevelDesign.Terrain;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.LevelDesign
{
    [Serializable]
    public class CobraTerrainData
    {
        public string Name;
        public TerrainType Type;
        public Vector3 Position;
        public Quaternion Rotation;
        public LayerType Layer;
        public MeshVerticesData MeshVerticesData;
        public CobraTerrainLogic TerrainLogic;

        public SpawnAuthorityType SpawnAuthorityType
        {
            get
            {
                // Any other TerrainType throws ArgumentOutOfRangeException, so new terrain types
                // need a case here.
                switch (Type)
                {
                    case TerrainType.Sidewalk:
                        return SpawnAuthorityType.ClientOnly;
                    case TerrainType.Park:
                        return SpawnAuthorityType.ClientOnly;
                    case TerrainType.Rift:
                        return SpawnAuthorityType.ServerAndClient;
                    case TerrainType.Slow:
                        return SpawnAuthorityType.ServerAndClient;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
