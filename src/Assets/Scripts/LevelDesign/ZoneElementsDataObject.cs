using System.Collections.Generic;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.Types;
using UnityEngine;

/// <summary>
/// This class holds logic dictating where an individual element will spawn,
/// which depends on its size and what zone it is spawning in
/// </summary>

namespace Assets.Scripts.LevelDesign
{
    /// <summary>
    /// One asset per CellType, loaded from Resources/CellSizes under the name of the type.
    /// </summary>
    public class ZoneElementsDataObject : ScriptableObject
    {
        #region PrivateFields

        private const string CELL_SIZES_RESOURCES_PATH = "CellSizes/{0}";

        #endregion

        #region PublicFields

        public GameObject LogicGameobject;
        public List<ZoneElement> ZoneElements;

        #endregion

        #region PublicMethods
        
        public static ZoneElementsDataObject GetZoneElementsDataObjectWithType(CellType type)
        {
            string path = string.Format(CELL_SIZES_RESOURCES_PATH, type);
            // The as-cast gives null when the asset is missing or has the wrong type. Either way
            // the error below is logged and null is returned, so callers must check for it.
            ZoneElementsDataObject asset = Resources.Load(path) as ZoneElementsDataObject;

            if (asset == null)
            {
                Debug.LogErrorFormat("Tried to Get CellSizes object for type {0}, but no such object exists",type);
            }

            return asset; 
        }

        #endregion
    }
}
