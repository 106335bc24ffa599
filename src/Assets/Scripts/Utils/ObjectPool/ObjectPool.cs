using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Utils.ObjectPool
{
    /// <summary>
    /// A generic implementation of an object pool
    /// </summary>
    /// <typeparam name="TObjectType">Object type to have a pool of</typeparam>
    public partial class ObjectPool<TObjectType> where TObjectType : Behaviour, IPoolableObject<TObjectType>
    {
        private TObjectType _adamPrefab;
        private int _maxCount;
        private Transform _container;
        private Stack<TObjectType> _instances = new Stack<TObjectType>();
        private bool _isUiElement;

        private ObjectPool()
        {
        }

        /// <summary>
        /// Returns a pool for the given prefab
        /// </summary>
        /// <param name="prefab">Prefab you wish to pool</param>
        /// <param name="startingCount">The number of instances to create and thus have available to immediately use</param>
        /// <param name="maxCount">The maximum amount of blocks this pool can produce. Set 0 for no limit</param>
        /// <param name="isUiElement">Creates a blank object for container instead of a RectTransform when is true</param>
        public static ObjectPool<TObjectType> GetOrCreatePool(TObjectType prefab, int startingCount = 0, int maxCount = 0, bool isUiElement = false)
        {
            // A maxCount of 0 means no limit. A negative maxCount, or one below startingCount,
            // returns null instead of a pool.
            if (maxCount < 0 || (maxCount != 0 && maxCount < startingCount))
            {
                Debug.LogError("Invalid pool parameters.");
                return null;
            }
            // Each call builds a new pool with its own container GameObject named after the
            // prefab.
            var result = new ObjectPool<TObjectType>
            {
                _container = new GameObject(prefab.name + " object pool").transform,
                _adamPrefab = prefab,
                _maxCount = maxCount,
                _isUiElement = isUiElement
            };

            // Instances created up front are pushed onto the stack, so they can be used at once.
            for (int i = 0; i < startingCount; i++)
            {
                var instance = result.CreateNewInstance(isUiElement);
                result._instances.Push(instance);
            }

            return result;
        }

        /// <summary>
        /// Access the container holding this pool's non-active mapping blocks
        /// </summary>
        public Transform Container { get { return _container; } }

        /// <summary>
        /// Moves an instance to `retired` status, allowing its use elsewhere.
        /// </summary>
        public void Recycle(TObjectType toRecycle)
        {
            // Recycled instances are reused last in, first out. The same instance pushed twice is
            // stored twice.
            _instances.Push(toRecycle);
            _recycledFrames[toRecycle] = Time.frameCount;
        }
    }
}
