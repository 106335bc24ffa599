using UnityEngine;

namespace Assets.Scripts.Utils.ObjectPool
{
    /// <summary>
    /// The pool's handing out, creating and cleaning of instances.
    /// </summary>
    public partial class ObjectPool<TObjectType>
    {
        private int _createdCount;
        private bool _delayedRecycle;
        private readonly System.Collections.Generic.Dictionary<TObjectType, int> _recycledFrames = new System.Collections.Generic.Dictionary<TObjectType, int>();

        /// <summary>
        /// Returns a pool whose recycled instances are handed out again only from the frame after their recycle,
        /// when <paramref name="delayedRecycle"/> is true, so an instance that recycles itself can finish its frame.
        /// </summary>
        public static ObjectPool<TObjectType> GetOrCreatePool(TObjectType prefab, bool delayedRecycle)
        {
            var pool = GetOrCreatePool(prefab);
            pool._delayedRecycle = delayedRecycle;
            return pool;
        }

        /// <summary>
        /// Hands out a recycled instance, or a new one; null once the pool's maximum is reached.
        /// </summary>
        public TObjectType Get()
        {
            var held = new System.Collections.Generic.Stack<TObjectType>();
            TObjectType result = null;
            while (_instances.Count > 0 && result == null)
            {
                var instance = _instances.Pop();
                if (instance == null)
                {
                    continue;
                }
                if (_delayedRecycle && IsRecycledThisFrame(instance))
                {
                    held.Push(instance);
                    continue;
                }
                result = instance;
            }
            while (held.Count > 0)
            {
                _instances.Push(held.Pop());
            }

            if (result == null)
            {
                if (_maxCount != 0 && _createdCount >= _maxCount)
                {
                    return null;
                }
                result = CreateNewInstance(_isUiElement);
            }
            result.gameObject.SetActive(true);
            return result;
        }

        private bool IsRecycledThisFrame(TObjectType instance)
        {
            int frame;
            return _recycledFrames.TryGetValue(instance, out frame) && frame == Time.frameCount;
        }

        /// <summary>
        /// Creates an instance of the prefab under the pool's container and tells it its pool.
        /// </summary>
        public TObjectType CreateNewInstance(bool isUiElement)
        {
            var instance = Object.Instantiate(_adamPrefab, _container, !isUiElement);
            _createdCount++;
            instance.Created(this);
            return instance;
        }

        /// <summary>
        /// Destroys the instances waiting in the pool and its container.
        /// </summary>
        public void Clean()
        {
            while (_instances.Count > 0)
            {
                var instance = _instances.Pop();
                if (instance != null)
                {
                    Object.Destroy(instance.gameObject);
                }
            }
            _recycledFrames.Clear();
            if (_container != null)
            {
                Object.Destroy(_container.gameObject);
            }
        }
    }
}
