/*
 * Jetpack that sits under a parent CompositeDurationAbility and toggles the owning unit's
 * AirborneHandler. Start resolves the parent and the handler, and logs an error and stops early if
 * either is missing. Activation is refused, with the cooldown reset, when the unit is already
 * airborne; otherwise the unit becomes airborne, a start loop sound plays and speed is boosted for
 * the parent's duration. StopLogic plays the end loop sound and clears the airborne state. Client
 * effects play Ascend, suppress the movement animation, and play Descend after the same duration
 * if the unit is still alive.
 */
using System;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    [JsonObject(MemberSerialization.OptIn)]
    [Skip]
    public class JetpackAbility : BaseAbility
    {
        private AirborneHandler _airborneHandler;
        private CompositeDurationAbility _compositeDurationAbility;
        /// <summary>
        /// Applied as a temporal Speed modifier lasting the parent's AbilityDuration; with the
        /// default 1.5 the unit moves at 150% while flying.
        /// </summary>
        [Tooltip("Movement speed modifier when activated (0 = rooted, 2 = 200% movement speed)")]
        [SerializeField]
        [Range(0f, 4f)]
        private float _movementSpeedModifier = 1.5f;

        protected override void Start()
        {
            base.Start();

            if (transform.parent == null) 
            {
                Debug.LogError("JetpackAbility expects to be nested under a CompositeDurationAbility!");
                return;
            }

            // The parent also supplies the duration used for the speed boost and for the descend
            // timing.
            _compositeDurationAbility = transform.parent.GetComponent<CompositeDurationAbility>();
            if (_compositeDurationAbility == null) 
            {
                Debug.LogError("JetpackAbility expects to be nested under a CompositeDurationAbility!");
                return;
            }

            _airborneHandler = OwningBaseUnit.GetComponent<AirborneHandler>();
            if (_airborneHandler == null) 
            {
                Debug.LogError(string.Format("Jetpack on non-airborne unit {0}!", OwningBaseUnit.name));
                return;
            }
        }

        protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input) {
            if (_airborneHandler.IsAirborne) {
                //abort activation if the unit is already airborne
                Cooldown.Reset();
                return;
            }

            ActivateJetpack(isFirstExecution, true);

            //temporary modify speed during duration
            OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(
                TemporalStatModifierType.Speed,
                _compositeDurationAbility.AbilityDuration,
                _movementSpeedModifier);
        }

        public override void StopLogic(bool isFirstExecution) {
            base.StopLogic(isFirstExecution);

            ActivateJetpack(isFirstExecution, false);
        }

        /// <summary>
        /// A single flag chooses both the loop sound and the airborne state: true for start, false
        /// for stop.
        /// </summary>
        private void ActivateJetpack(bool isFirstExecution, bool isJetPackActive) {
            if (isJetPackActive) {
                TryPlaySound(AbilitySoundType.StartLoop);
            } else {
                 TryPlaySound(AbilitySoundType.EndLoop);
            }
            _airborneHandler.SetAirborne(isJetPackActive, isFirstExecution);
        }

        protected override void ActivateClientEffects(PlayerInputCommandInput input) {
            _compositeDurationAbility.BaseAbilityModel.ActivateAnimation(AnimatorConsts.AnimatorParameterName.Ascend);

            OwningBaseUnit.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.SupressMovement, true);

            // Descend is scheduled for the parent's duration, the same span as the speed modifier
            // set in ActivateLogic.
            PromiseUtils.WaitFor(_compositeDurationAbility.AbilityDuration).Done(TryTriggerDescendAnimation);
        }

        private void TryTriggerDescendAnimation() 
        {
            // If the unit died mid-flight, the movement suppression is left on and the Descend
            // animation is skipped.
            if (!OwningBaseUnit.Damageable.IsAlive) 
            {
                return;
            }
            
            OwningBaseUnit.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.SupressMovement, false);
            _compositeDurationAbility.BaseAbilityModel.ActivateAnimation(AnimatorConsts.AnimatorParameterName.Descend);
        }
    }
}
