using Assets.Scripts.Utils.ObjectPool;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// A component that remembers the pool that created it and goes back to it with <see cref="Recycle"/>.
    /// </summary>
    public abstract class PoolableMonoBehaviour<T> : MonoBehaviour, IPoolableObject<T> where T : PoolableMonoBehaviour<T>
    {
        protected ObjectPool<T> _ownerPool;

        public void Created(ObjectPool<T> pool)
        {
            _ownerPool = pool;
        }

        /// <summary>
        /// Resets the object and returns it to its pool; an object that no pool created is destroyed instead.
        /// </summary>
        public void Recycle()
        {
            ResetObject();
            if (_ownerPool == null)
            {
                Destroy(gameObject);
                return;
            }
            _ownerPool.Recycle((T)this);
        }

        /// <summary>
        /// Puts the object back in the state it has before its next use.
        /// </summary>
        protected abstract void ResetObject();
    }
}
