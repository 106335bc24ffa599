/*
 * Adds the collider a terrain tile needs when Init is called. Rift tiles get a solid BoxCollider
 * shrunk on x and z, and Slow tiles get a trigger BoxCollider. Sidewalk and Park tiles get no
 * collider, and any other type throws ArgumentOutOfRangeException.
 */
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    #region PublicMethods

    public class CobraTerrainLogic : MonoBehaviour
    {
        /// <summary>
        /// Added to the collider's x and z size; for example a size of 10 by 10 becomes 8 by 8.
        /// </summary>
        private const float RIFT_TILE_COLLIDER_SCALE_OFFSET = -2;
        
        [SerializeField] private TerrainType _type;

        public TerrainType Type
        {
            get { return _type; }
        }
        
        /// <summary>
        /// Each call adds a new collider, so calling Init twice on a Rift or Slow tile leaves two
        /// colliders.
        /// </summary>
        public void Init()
        {
            switch (_type)
            {
                case TerrainType.Sidewalk:
                    break;
                case TerrainType.Park:
                    break;
                case TerrainType.Rift:
                    var boxCollider = gameObject.AddComponent<BoxCollider>();
                    boxCollider.size = new Vector3(boxCollider.size.x + RIFT_TILE_COLLIDER_SCALE_OFFSET, boxCollider.size.y, boxCollider.size.z + RIFT_TILE_COLLIDER_SCALE_OFFSET);
                    break;
                case TerrainType.Slow:
                    var slowBoxCollider = gameObject.AddComponent<BoxCollider>();
                    slowBoxCollider.isTrigger = true;
                    break;
                default: throw new System.ArgumentOutOfRangeException();
            }
        }
        
        #endregion

    }

}
