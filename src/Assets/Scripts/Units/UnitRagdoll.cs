/*
 * Holds a ragdoll body inert (kinematic, collider off) until Animate. On a client, with a force
 * stored by SetForce, Animate enables physics and gravity and applies that force as an impulse
 * plus a random spin.
 */
using Assets.Scripts.Networking;
using UnityEngine;

namespace Assets.Scripts.Units
{
	[Beebyte.Obfuscator.NoNeedToSkip]
	public class UnitRagdoll : MonoBehaviour
	{
		private Vector3? _storedVelocity;

		public Vector3? StoredVelocity
		{
			get { return _storedVelocity; }
		}

		private Collider _collider;
		private Rigidbody _rigidbody;

		private void Awake()
		{
			_rigidbody = GetComponent<Rigidbody>();
			_rigidbody.isKinematic = true;
			
			_collider = GetComponent<Collider>();
			_collider.enabled = false;
		}

		public void SetForce(Vector3 force)
		{
			_storedVelocity = force;
		}

		public void Animate()
		{
			if (!WelrenexNetworkManager.IsClient || !_storedVelocity.HasValue)
			{
				return;
			}

			_rigidbody.isKinematic = false;
			_rigidbody.useGravity = true;
			_collider.enabled = true;

			_rigidbody.AddForce(_storedVelocity.Value, ForceMode.Impulse);
			// The spin grows with force size: for magnitude 5 the z torque falls between 0 and 80.
			_rigidbody.AddTorque(0f, 0f, Random.value * _storedVelocity.Value.magnitude * 16f);
		}
	}
}
