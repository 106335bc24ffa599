using System;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    /// <summary>
    /// This class holds mesh data about vertices for a CobraTerrainData object
    /// </summary>
    [Serializable]
    public class MeshVerticesData
    {
        #region PublicFields

        /// <summary>
        /// Shared mesh and materials, so any edit to them reaches every user.
        /// </summary>
        public Mesh SharedMesh;
        public Material[] SharedMaterials;

        #endregion
    }
}
