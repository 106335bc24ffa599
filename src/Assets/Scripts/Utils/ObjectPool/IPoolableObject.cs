namespace Assets.Scripts.Utils.ObjectPool
{
    /// <summary>
    /// An object that an <see cref="ObjectPool{TObjectType}"/> creates and hands out again after it is recycled.
    /// </summary>
    public interface IPoolableObject<T> where T : UnityEngine.Behaviour, IPoolableObject<T>
    {
        /// <summary>
        /// Called by the pool right after it creates the object, so the object can recycle itself later.
        /// </summary>
        void Created(ObjectPool<T> pool);
    }
}
