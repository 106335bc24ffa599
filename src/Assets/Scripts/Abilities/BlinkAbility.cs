/*
 * Teleports the owning unit a set distance along its last movement input, or along its facing when
 * there is no input. The move happens in InternalTick, on the first execution, when active time
 * passes _blinkDelay. It runs only on the server or on the owning instance; ActivateLogic is
 * empty. On activation, clients hide the unit and spawn a start effect facing the landing point.
 * After _blinkDelay + _showUpDelay they show the unit again with an end effect.
 */
using System.Collections;
using Newtonsoft.Json;
using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	[JsonObject(MemberSerialization.OptIn)]
	[Skip]
	public class BlinkAbility : BaseAbility
	{
		[Tooltip("How far should the unit teleport to")]
		[Range(5, 30)]
		[JsonProperty]
		[SerializeField]
		private float _blinkDistance = 5f;
		[Tooltip("How much delay should be before we teleport the unit")]
		[Range(0f, 1f)]
		[JsonProperty]
		[SerializeField]
		private float _blinkDelay = 0.5f;
		[Tooltip("The maximum amount of times we iterate to find a suitable landing position")]
		[Range(1, 10)]
		[JsonProperty]
		[SerializeField]
		private int _maxIterationsToFindSuitableLandingLocation = 6;
		/// <summary>
		/// Client-only visual delay after the teleport (at _blinkDelay) before the unit reappears;
		/// it is not serialized to Json.
		/// </summary>
		[Tooltip("Show teleported unit in new position after delay")]
		[Range(0.1f, 0.5f)]
		[SerializeField]
		private float _showUpDelay = 0.3f;

		protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input) { }

		protected override void InternalTick(bool isFirstExecution)
		{
			base.InternalTick(isFirstExecution);

			if (!isFirstExecution || !DidActiveTimeJustPassed(_blinkDelay))
			{
				return;
			}

			BlinkLogic();
		}

		private void BlinkFx()
		{
			if (!isClient)
			{
				return;
			}

			StartBlink();
		}

		private void BlinkLogic()
		{
			if (!isServer && !isMine)
			{
				return;
			}

			// The landing point is recomputed at the moment of the move, so it can differ from the
			// one used to aim the start effect if the input changed during the delay.
			Vector3 landingPoint = GetNearestLandingPoint();
			OwningBaseUnit.transform.position = landingPoint;
		}

		private void StartBlink()
		{
			OwningBaseUnit.SetVisibility(false);

			Vector3 landingPoint = GetNearestLandingPoint();
			Vector3 landingDirection = landingPoint - OwningBaseUnit.Transform.position;
			Quaternion rotation = Quaternion.LookRotation(landingDirection);

			EffectManager.Instance.SpawnNetworkedScaledEffect(EffectType.HumanBlinkStart, OwningBaseUnit.Transform.position, 1f, true, rotation, true);
		}

		private IEnumerator EndBlink(float delay)
		{
			yield return new WaitForSeconds(delay);

			OwningBaseUnit.SetVisibility(true);

			EffectManager.Instance.SpawnNetworkedScaledEffect(EffectType.HumanBlinkEnd, OwningBaseUnit.Transform.position, 1.5f, true, true);
		}

		private Vector3 GetNearestLandingPoint()
		{
			var gameBounds = NetworkedSegmentManager.Instance.ActiveGameBounds;

			// MovementDirection is used as given, so its length scales the distance: a direction
			// of length 1 with the default distance of 5 lands 5 units away.
			var movementDirection = OwningBaseUnit.LastPlayerInput != null && OwningBaseUnit.LastPlayerInput.MovementDirection != Vector3Util.Zero ?
				OwningBaseUnit.LastPlayerInput.MovementDirection :
				OwningBaseUnit.Transform.forward;

			var endPosition = OwningBaseUnit.Transform.position + (_blinkDistance * movementDirection);
			// The end point is first clamped into the active game bounds. It is then searched for
			// a capsule-sized spot free of movement blockers, with at most
			// _maxIterationsToFindSuitableLandingLocation tries.
			endPosition = gameBounds.ClosestPoint(endPosition);
			return PhysicsCastingUtil.FindNearestCollisionFreeCapsuleCast(endPosition, OwningBaseUnit.CharacterController.height, OwningBaseUnit.CharacterController.radius, _maxIterationsToFindSuitableLandingLocation, Masks.MovementBlockers);
		}

		protected override void ActivateClientEffects(PlayerInputCommandInput input)
		{
			BlinkFx();
			// Reappearance is timed from activation: with the defaults, 0.5 + 0.3 keeps the unit
			// hidden for 0.8 s.
			StartCoroutine(EndBlink(_blinkDelay + _showUpDelay));
		}
	}
}
