/*
 * Applies an ability to every unit inside a physics-cast area, and only on the server, on the
 * first execution. The cast runs inside LagCompensateAction using the shape from the required
 * PhysicsCastData component, placed at this object's position and rotation and limited to
 * _affectedLayers. Each hit collider whose object carries a BaseUnit is passed to the subclass's
 * ActivateLogicOnUnitInRange. Clients only play the one-shot sound.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities.Base
{
	[RequireComponent(typeof(PhysicsCastData))]
	[JsonObject(MemberSerialization.OptIn)]
	[Skip]
	public abstract class BaseAreaOfEffectAbility : BaseAbility
	{
		[Tooltip("What collider layers are affected by the area of effect ability")]
		[JsonProperty]
		[SerializeField]
		private LayerMask _affectedLayers;

		private PhysicsCastData _physicsCastData;
		protected PhysicsCastData PhysicsCastData => _physicsCastData;

		protected override void Awake()
		{
			base.Awake();
			// RequireComponent guarantees the component exists on this object, so it is cached
			// once here.
			_physicsCastData = GetComponent<PhysicsCastData>();
		}

		protected override void ActivateClientEffects(PlayerInputCommandInput input)
		{
			TryPlaySound(AbilitySoundType.OneShot);
		}

		protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
		{
			if (!isServer || !isFirstExecution)
			{
				return;
			}

			Collider[] colliders = null;
			LagCompensateAction(input, (isHost) =>
			{
				colliders = PhysicsCastingUtil.Cast(transform.position, transform.rotation, _physicsCastData, _affectedLayers);
			});
			if (colliders == null || colliders.Length == 0)
			{
				return;
			}

			foreach (Collider collider in colliders)
			{
				// GetComponent looks only at the collider's own object, so a collider on a child
				// object of a unit is skipped. A unit hit through several colliders is passed once
				// per collider.
				BaseUnit unit = collider.GetComponent<BaseUnit>();
				if (unit == null)
				{
					continue;
				}

				ActivateLogicOnUnitInRange(unit);
			}
		}

		protected abstract void ActivateLogicOnUnitInRange(BaseUnit unit);
	}
}
