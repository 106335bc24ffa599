using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using UnityEngine;

namespace Assets.Scripts
{
	/// <summary>
	/// Base class for poolable bullet trails.
	/// </summary>
	public abstract class BaseBulletTrail : PoolableMonoBehaviour<BaseBulletTrail>, IPoolableObject<BaseBulletTrail>
	{
		/// <summary>
		/// Each trail is recycled back to its pool by the subclass when its animation ends.
		/// </summary>
		public abstract void Fire(Vector3 start, Vector3 target, bool isRemoteProjectile);
	}
}
