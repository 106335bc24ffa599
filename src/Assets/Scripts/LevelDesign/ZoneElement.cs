using System;
using UnityEngine;

/// <summary>
/// This class holds data for an individual ZoneElement, including its size, which dictates 
/// in which CellZoneObject it will spawn, as well as the prefab to spawn.
/// </summary>

namespace Assets.Scripts.LevelDesign
{
    [System.Serializable]
    public class ZoneElement
    {
        #region PublicFields

        /// <summary>
        /// Matched exactly against a cell's scale, with x against scale x and y against scale z,
        /// when ZoneCell picks an element.
        /// </summary>
        public Vector2 Size;
        public GameObject Prefab;
        /// <summary>
        /// Yaw in degrees. A quarter turn (90 or 270) makes ZoneCell swap the collider's x and z
        /// size; 0 and 180 keep it.
        /// </summary>
        public int Rotation;

        #endregion
    }
}
