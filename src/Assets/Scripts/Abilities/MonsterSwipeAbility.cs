/*
 * Resolves a monster's melee swipe: the logic pass deals damage to everything inside a
 * lag-compensated physics cast in front of the unit, then dashes the unit forward. On the client
 * side, ActivateClientEffects shows a left or right swipe effect chosen by an animator flag, then
 * drives the attack animation. DisableSwipesEffectGameobjects turns both swipe effects off after a
 * delay. Damage is credited to the unit itself when it is a minion, and to the owning monster
 * otherwise. Only in the non-minion branch do surviving targets get a server-side push scaled by
 * their friction, and crawlers play a ricochet effect.
 */
using System.Collections.Generic;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    [JsonObject(MemberSerialization.OptIn)]
    [Skip]
    [RequireComponent(typeof(PhysicsCastData))]
    public class MonsterSwipeAbility : BaseMonsterDamageAbility
    {
        [JsonProperty, SerializeField, Tooltip("The delay for activation of client side hit indication (should reflect the apparent contact time of the animation")]
        private float _hitDelayTime;

        [SerializeField, Tooltip("The hit ricochet effect")]
        private ParticleSystem _hitRicochetEffectParticleSystem;

        private PhysicsCastData _physicsCastData;

        /// <summary>
        /// Cached on first use. The `!` check is Unity's null test, so the cache is looked up again
        /// if the model object is destroyed, and on every call when the model is not a
        /// BruiserModel.
        /// </summary>
        private BruiserModel _bruiserModel;

        [SerializeField, Tooltip("Multiplier on the attack actual speed"), Range(0.2f, 3f), JsonProperty]
        private float _attackSpeedMultiplier = 1f;

        [Range(0f, 100f), JsonProperty, SerializeField, Tooltip("The velocity force the monster should dash on attack")]
        private float _dashForce = 2f;

        /// <summary>
        /// Only serialized and declared here. AttackDamage runs immediately within ActivateLogic
        /// and does not read it.
        /// </summary>
        [JsonProperty, Tooltip("SERVER: Delay amount between receiving the command and dealing damage"), SerializeField]
        private float _serverDamageDealDelay = .15f;

        [JsonProperty, Range(0f, 200f), SerializeField, Tooltip("SERVER: Force to push unit back if not dead when hit")]
        private float _pushForce = 50;

        /// <summary>
        /// Divisor in the push formula: a target whose friction equals this value gets exactly
        /// _pushForce, and higher friction gets proportionally more.
        /// </summary>
        [JsonProperty, Range(0.001f, 1f), SerializeField, Tooltip("SERVER: The baseline friction this force is applied to; used to calculate how much push force to apply on units with different frictions")]
        private float _baselineFrictionPush = 0.2f;

        [Tooltip("The duration after which the swipe effect can be disabled"), SerializeField]
        private float _swipeEffectDisableDelay = .6f;

        protected override bool ShouldLagCompensate => true;

        protected override void Awake()
        {
            base.Awake();
            _physicsCastData = GetComponent<PhysicsCastData>();
        }

        protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
        {
            // Damage is resolved before the dash, so the cast uses the unit's position at
            // activation rather than after it has been pushed forward.
            AttackDamage(input);

            // Forced dash logic, not actual moving casted by player
            if (_dashForce > 0)
            {
                // With the default _dashForce of 2, the forced velocity is the unit's forward
                // direction scaled to length 2. A value of 0 skips the dash entirely.
                OwningBaseUnit.SetForcedVelocity(OwningBaseUnit.transform.forward.ToVector2() * _dashForce);
            }
        }

        protected override void ActivateClientEffects(PlayerInputCommandInput input)
        {
            // Logs which of the two references is missing. The second argument is guarded so the
            // log itself cannot dereference a null unit.
            if (OwningBaseUnit == null || OwningBaseUnit.ModelAnimator == null)
            {
                Debug.LogErrorFormat("OwningBaseUnit is: {0}, Animator is: {1}", OwningBaseUnit, OwningBaseUnit != null ? OwningBaseUnit.ModelAnimator : null);
                return;
            }

            // Nothing visual happens until the animator is initialized, so neither the swipe
            // effect nor the attack trigger fires before then.
            if (OwningBaseUnit.ModelAnimator.isInitialized)
            {

                #region Enable Swipe Effect
                if (!_bruiserModel) _bruiserModel = OwningBaseUnit.BaseUnitModel as BruiserModel;
                if (_bruiserModel != null)
                {
                    // The animator's SwipeSideToggle bool picks the side: true shows the
                    // right-hand effect and false the left-hand one.
                    bool swipeBool = OwningBaseUnit.ModelAnimator.GetBool(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.SwipeSideToggle]);
                    if (swipeBool)
                    {
                        _bruiserModel.SwipeEffectRightGameobject.SetActive(true);
                    }
                    else
                    {
                        _bruiserModel.SwipeEffectLeftGameobject.SetActive(true);
                    }
                    // Both sides are disabled together after _swipeEffectDisableDelay (0.6 s by
                    // default), whichever one was shown.
                    PromiseUtils.WaitFor(_swipeEffectDisableDelay).Done(DisableSwipesEffectGameobjects);
                }
                #endregion Enable Swipe Effect

                // AttackSpeed is set before the trigger so the attack animation starts at the
                // configured speed multiplier.
                OwningBaseUnit.ModelAnimator.SetFloat("AttackSpeed", _attackSpeedMultiplier);
                OwningBaseUnit.ModelAnimator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Attack]);
            }
        }

        private void DisableSwipesEffectGameobjects()
        {
            // Resolves the model again in case this runs before ActivateClientEffects has cached
            // it or after the cached object was destroyed. It returns quietly when the model is
            // not a BruiserModel.
            if (!_bruiserModel) _bruiserModel = OwningBaseUnit.BaseUnitModel as BruiserModel;
            if (_bruiserModel == null)
            {
                return;
            }
            _bruiserModel.SwipeEffectRightGameobject.SetActive(false);
            _bruiserModel.SwipeEffectLeftGameobject.SetActive(false);
        }

        private void AttackDamage(PlayerInputCommandInput input)
        {
            List<Damageable> validHitDamageables = null;
            // The cast runs inside LagCompensateAction. Its centre sits CastDistanceFromOrigin
            // ahead of the unit, for example 1.5 units in front when that distance is 1.5, and it
            // uses the unit's rotation.
            LagCompensateAction(input, a => validHitDamageables = AOEWeaponUtil.GetValidHitDamageables(
                transform.position + transform.forward * _physicsCastData.CastDistanceFromOrigin,
                transform.rotation,
                _physicsCastData,
                Masks.MonsterAttacks));

            foreach (var damageable in validHitDamageables)
            {
                if (OwningBaseUnit.IsMinion)
                {
                    // Assuming that the monster owns the minion perform this
                    DamageManager.ApplyDamage(this, OwningBaseUnit, damageable, Damage);
                }
                else
                {
                    DamageManager.ApplyDamage(this, OwnerMonster, damageable, Damage);

                    // Logic specific to monsters hitting a creature with frictions
                    if (isServer && _pushForce > 0 && damageable.IsAlive && damageable.BaseUnit != null)
                    {
                        // ReSharper disable once PossibleNullReferenceException
                        var directionVector = damageable.transform.position - transform.position;
                        // Pushes the target along the direction from attacker to target. Example:
                        // _pushForce 50, target friction 0.4, baseline 0.2 gives a speed of 50 ×
                        // (0.4 / 0.2) = 100.
                        damageable.BaseUnit.SetForcedVelocity(directionVector.normalized.ToVector2() * _pushForce * (damageable.BaseUnit.ForcedVelocityFriction / _baselineFrictionPush));
                    }

                    // The isPlaying check keeps several hits in one swipe from restarting the
                    // ricochet effect; only the first starts it.
                    if (OwningBaseUnit.Type == UnitType.Crawler && _hitRicochetEffectParticleSystem != null && !_hitRicochetEffectParticleSystem.isPlaying)
                    {
                        _hitRicochetEffectParticleSystem.Play(true);
                    }
                }
            }
        }
    }
}
