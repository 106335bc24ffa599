/*
 * A mine that scans on the server at a fixed interval for a collider on the move layers, then
 * chases it every frame and explodes after a follow time. The server moves the mine toward the
 * target and copies its horizontal position into a synced Vector2. Remote clients move toward that
 * position at the same speed while keeping their own height. The inherited activation then runs
 * the explosion.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
	[Skip]
	[UsedImplicitly]
	[NetworkSettings(channel = 2, sendInterval = 0.3f)]
	[JsonObject(MemberSerialization.OptIn)]
	public class MovingMine : Mine
	{
		[JsonProperty]
		[SerializeField]
		private LayerMask _moveMask;
		/// <summary>
		/// Horizontal position from ToVector2. Clients treat Vector2.zero as not yet set.
		/// </summary>
		[SyncVar]
		private Vector2 _positionSyncVar;
		private Transform _target;
		[SerializeField]
		[JsonProperty]
		private float _targetDetectionRadius = 10;
		[JsonProperty]
		[SerializeField]
		private float _movementSpeed = 10f;
		[SerializeField]
		[JsonProperty]
		private float _scanInterval = 1f;
		[SerializeField]
		[JsonProperty]
		private float _timeToFollowBeforeExplode = 2f;

		/// <summary>
		/// A one-slot buffer, so each overlap query keeps at most one hit and allocates nothing per
		/// scan.
		/// </summary>
		private readonly Collider[] _colliders = new Collider[1];

		public override void OnStartServer()
		{
			base.OnStartServer();

			InvokeRepeating("SearchForTarget", _scanInterval, _scanInterval);
		}

		private void SearchForTarget()
		{
			if (Physics.OverlapSphereNonAlloc(transform.position, _targetDetectionRadius, _colliders, _moveMask) == 0)
			{
				return;
			}

			// Stops the repeating scan, so the target stays fixed once found.
			CancelInvoke();

			_target = _colliders[0].transform;
			// With a follow time of zero or less, no timed explosion is scheduled here.
			if (_timeToFollowBeforeExplode > 0)
			{
				Invoke("OnActivate", _timeToFollowBeforeExplode);
			}
		}

		protected override void OnActivate()
		{
			// Cancels any pending scan or follow timer, so an activation from the base trap does
			// not leave the timed OnActivate to fire again.
			CancelInvoke();
			base.OnActivate();
		}

		private void Update()
		{
			UpdateServer();
			UpdateClient();
		}

		private void UpdateClient()
		{
			// Skipped on the host, where UpdateServer already moves the transform.
			if (!isClient || isServer || _positionSyncVar == Vector2.zero)
			{
				return;
			}

			var targetPosition = _positionSyncVar.AsVector3();
			var currentPosition = transform.position;
			// Keeps the client's own height, because the synced value carries only two axes.
			targetPosition.y = currentPosition.y;

			transform.position = Vector3.MoveTowards(currentPosition, targetPosition, _movementSpeed * Time.deltaTime);
		}

		private void UpdateServer()
		{
			if (!isServer || _target == null)
			{
				return;
			}

			transform.position = Vector3.MoveTowards(transform.position, _target.position, _movementSpeed * Time.deltaTime);

			Network_positionSyncVar = transform.position.ToVector2();
		}

		#region "UNET RAW"

		public Vector2 Network_positionSyncVar
		{
			get
			{
				return _positionSyncVar;
			}
			[param: System.Runtime.InteropServices.In] set
			{
				SetSyncVar(value, ref _positionSyncVar, 2u);
			}
		}

		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			bool baseResult = base.OnSerialize(writer, forceAll);
			if (forceAll)
			{
				writer.Write(_positionSyncVar);
				return true;
			}
			bool result = false;
			if ((base.syncVarDirtyBits & 2u) != 0)
			{
				if (!result)
				{
					writer.WritePackedUInt32(base.syncVarDirtyBits);
					result = true;
				}
				writer.Write(_positionSyncVar);
			}
			if (!result)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
			}
			return result || baseResult;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			base.OnDeserialize(reader, initialState);
			if (initialState)
			{
				_positionSyncVar = reader.ReadVector2();
				return;
			}
			int num = (int)reader.ReadPackedUInt32();
			if ((num & 2) != 0)
			{
				_positionSyncVar = reader.ReadVector2();
			}
		}

		#endregion
	}
}
