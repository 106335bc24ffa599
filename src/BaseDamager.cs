/*
 * Base class for components that damage a Damageable at a position; it holds a serialized damage
 * amount and a hit effect.
 */
using UnityEngine;

	public abstract class BaseDamager : MonoBehaviour
	{
		public float DamageAmount
		{
			get
			{
				return _damageAmount;
			}
		}

		public abstract void Damage(Damageable unit, Vector3 position, int layerMask = -1);

		[SerializeField]
		protected float _damageAmount;
		
		[SerializeField]
		protected ParticleSystem _hitEffect;
	}
