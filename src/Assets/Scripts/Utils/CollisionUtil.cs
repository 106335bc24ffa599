using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Layer-matrix and free-space queries.
    /// </summary>
    public static class CollisionUtil
    {
        /// <summary>
        /// The mask of every layer the game object's layer collides with in the physics settings.
        /// </summary>
        public static int GetCollisionBitmask(GameObject gameObject)
        {
            int mask = 0;
            for (int layer = 0; layer < 32; layer++)
            {
                if (!Physics.GetIgnoreLayerCollision(gameObject.layer, layer))
                {
                    mask |= 1 << layer;
                }
            }

            return mask;
        }

        /// <summary>
        /// A random ground point inside the rect (x and z) where a sphere of the radius touches
        /// nothing in the mask, trying up to maxIterations points; null when none was free.
        /// </summary>
        public static Vector3? FindCollisionFreeRandomPosition(Rect rect, float radius, LayerMask mask, int maxIterations)
        {
            for (int i = 0; i < maxIterations; i++)
            {
                var position = new Vector3(Random.Range(rect.xMin, rect.xMax), 0f, Random.Range(rect.yMin, rect.yMax));
                if (!Physics.CheckSphere(position, radius, mask))
                {
                    return position;
                }
            }

            return null;
        }
    }
}
