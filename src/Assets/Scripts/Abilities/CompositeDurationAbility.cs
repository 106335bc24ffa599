/*
 * A composite whose nested abilities are driven by elapsed active time, not by the activation
 * itself. Each tick compares ActiveTime with the time one fixedDeltaTime earlier to detect
 * crossings. Crossing the start delay shows the range indicator, can lock ability input, and
 * activates the nested abilities. Crossing start delay plus duration hides the indicator and stops
 * them. In between, crossing a multiple of the repeat interval activates them again. When nested
 * under another CompositeDurationAbility, it copies that one's duration, start delay and cooldown.
 */
using Newtonsoft.Json;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	[Skip]
	[JsonObject(MemberSerialization.OptIn)]
	public class CompositeDurationAbility : CompositeAbility
	{
		[SerializeField]
		[JsonProperty]
		[Tooltip("Initial time delay before the ability starts")]
		[Range(0f, 10f)]
		private float _startDelay = 0f;
		[Tooltip("After starts, how often should repeat activating nested abilities (0 = no repetition)")]
		[JsonProperty]
		[SerializeField]
		[Range(0f, 5f)]
		private float _repeatInterval = 0f;
		[SerializeField]
		[Tooltip("Does the ability activation disables ability input for the duration of this ability")]
		[JsonProperty]
		private bool _disablesAbilityInput = false;
		[Tooltip("The duration of the ability after it starts (delay not included)")]
		[Range(0.1f, 10f)]
		[JsonProperty]
		[SerializeField]
		private float _abilityDuration = 1f;
		public float AbilityDuration => _abilityDuration;

		private float _endTime;
		
		protected override void Start()
		{
			// setup from parent, if exists
			base.Start();

			if (transform.parent != null)
			{
				// Searching from the parent transform covers the parent and its ancestors, never
				// this object, so the nearest duration ability above is used.
				CompositeDurationAbility durationPArent = transform.parent.GetComponentInParent<CompositeDurationAbility>();
				if (durationPArent != null)
				{
					_abilityDuration = durationPArent.AbilityDuration;
					_startDelay = durationPArent._startDelay;
					Cooldown.CooldownTime = durationPArent.Cooldown.CooldownTime;
				}
			}

			// With a delay of 0.5 and a duration of 1, the end time is 1.5, which must not exceed
			// the cooldown; a violation only logs an error.
			_endTime = _startDelay + _abilityDuration;

			if (_endTime > Cooldown.CooldownTime)
			{
				Debug.LogErrorFormat("Ability {0} has longer delay + duration than it's cooldown!", name);
				return;
			}
		}

		protected override void ActivateLogic(bool isFirstExecution, Networking.V2.Player.PlayerInputCommandInput input)
		{
		
		}

		protected override void ActivateClientEffects(Networking.V2.Player.PlayerInputCommandInput input)
		{
			
		}

		protected override void InternalTick(bool isFirstExecution)
		{
			base.InternalTick(isFirstExecution);

			float time = ActiveTime;
			// An ActiveTime of zero is treated as not running.
			if (time.Equals(0))
			{
				return;
			}
			
			float previousTime = FloatUtil.SafeFloatSubtraction(time, Time.fixedDeltaTime);

			// start start delay - active the ability
			if (previousTime <= _startDelay && time >= _startDelay)
			{
				SetRangeIndicatorForcfullyActive(true);

				if (_disablesAbilityInput)
				{
					OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.AbilityInputLock, _abilityDuration, 1f);
				}
				TryActivateNestedBaseAbilities(isFirstExecution);
			}
			// the end of the ability - stop it and any possible effects
			else if (previousTime <= _endTime && time >= _endTime)
			{
				SetRangeIndicatorForcfullyActive(false);
				TryStopNestedBaseAbilities(isFirstExecution);
			}
			// (optional) repeating time based activations
			else if (!_repeatInterval.Equals(0))
			{
				// no repeats after it's over
				if (time >= _endTime)
				{
					return;
				}

				// offset for delay
				if (_startDelay > 0)
				{
					time = FloatUtil.SafeFloatSubtraction(time, _startDelay);
					previousTime = FloatUtil.SafeFloatSubtraction(previousTime, _startDelay);
				}

				// With an interval of 0.25 and a delay of 0.5, ActiveTime 0.76 gives offset times
				// 0.26 and 0.24. Their counts are 1 and 0, so the nested abilities fire again. A
				// repeat boundary that falls on the start or end tick is handled by those branches
				// only.
				int repeatCountedTime = (int)FloatUtil.SafeFloatDivision(time, _repeatInterval);
				int repeatCountedPrevTime = (int)FloatUtil.SafeFloatDivision(previousTime, _repeatInterval);

				if (repeatCountedTime != repeatCountedPrevTime)
				{
					TryActivateNestedBaseAbilities(isFirstExecution);
				}
			}
		}
	}
}
