/*
 * Implements a monster smash that hits a row of points ahead of the monster. On activation the
 * server runs SmashDamage, applying explosive damage at each point with falling strength. Clients
 * run SmashFx instead, raising a rock formation and a crack segment at the same points, shaking
 * the camera, then playing the out animations and restoring the effect objects' parent. Both
 * coroutines capture position and forward before waiting and share GetSmashPosition and the timing
 * fields, so the visuals line up with the hits.
 */
using System.Collections;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units.Monster;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    [RequireComponent(typeof(PhysicsCastData))]
    [JsonObject(MemberSerialization.OptIn), Skip]
    public class MonsterSmashAbility : BaseMonsterDamageAbility
    {
        /// <summary>
        /// SmashFx expects at least _smashAmount entries, one rock animator per smash.
        /// </summary>
        [SerializeField, Tooltip("The animators controlling each rock formation animation")]
        private Animator[] _rockFormationAnimators;

        [SerializeField, Tooltip("The animator controlling the crack")]
        private Animator _crackAnimator;

        /// <summary>
        /// GetSmashDamage subtracts it once per smash index: with 0.2 the three default smashes
        /// deal 100%, 80% and 60% of Damage.
        /// </summary>
        [JsonProperty, SerializeField, Tooltip("The amount of damage drop between smash intervals in accumilating percentage"), Range(0, 1)]
        private float _smashDamageDecay = 0.2f;
        
        [JsonProperty, SerializeField, Tooltip("The delay the first explosion"), Range(0, 2)]
        private float _initialDelay = 1f;

        [SerializeField, Tooltip("The delay between each smash explosion"), JsonProperty, Range(0, 2)]
        private float _smashDelay = 0.4f;

        [SerializeField, Tooltip("The duration the effect is visible before removing it"), Range(0, 10f)]
        private float _smashLifetime = 3f;

        [SerializeField, Tooltip("The duration of the longest out animation"), Range(0, 10f)]
        private float _maxOutAnimationDuration = 3f;

        [SerializeField, Tooltip("How long before the each damage iteration should we trigger the rock animation"), Range(0, 1f)]
        private float _rockFormationPretriggerDuration = 0.2f;

        [SerializeField, Tooltip("The maximum distance to shake the screen for other units")]
        private float _maxShakeDistance = 50;

        private PhysicsCastData _physicsCastData;
        /// <summary>
        /// Parent of the crack at Start, restored once the effects have faded out.
        /// </summary>
        private Transform _animatorOriginalParent;
        /// <summary>
        /// Model rotation captured at activation; every rock and the crack use it.
        /// </summary>
        private Quaternion _smashRotation;

        [JsonProperty, SerializeField, Range(1, 5)]
        private int _smashAmount = 3;

        [JsonProperty, SerializeField, Tooltip("The space between smash positions"), Range(0, 12f)]
        private float _interSmashDistance = 6.5f;

        [SerializeField]
        private float _shakeForce = 0.06f;

        /// <summary>
        /// Distance to the last smash point, CastDistanceFromOrigin + (_smashAmount - 1) *
        /// _interSmashDistance, e.g. d + 13 for three smashes 6.5 apart; the crack is scaled by it.
        /// </summary>
        public float TotalSmashLength
        {
            get { return GetSmashPosition(_smashAmount - 1, Vector3.zero, Vector3.forward).magnitude; }
        }
        
        protected override void Start()
        {
            base.Start();

            _physicsCastData = GetComponent<PhysicsCastData>();
            _animatorOriginalParent = _crackAnimator.transform.parent;
        }

        /// <summary>
        /// Server hits: the first after _initialDelay shortened by GetActivationRemoteDelay(), then
        /// one every _smashDelay, each with the cast sphere's radius.
        /// </summary>
        private IEnumerator SmashDamage()
        {
            // Direction and origin are captured before the initial delay, as the effects do, so
            // the hits land where the rocks and crack show.
            var forward = OwningBaseUnit.transform.forward;
            var from = OwningBaseUnit.transform.position;

            yield return new WaitForSeconds(_initialDelay - GetActivationRemoteDelay());

            for (var smashIndex = 0; smashIndex < _smashAmount; smashIndex++)
            {
                var currentSmashPosition = GetSmashPosition(smashIndex, from, forward);
                var damage = GetSmashDamage(smashIndex);

                DamageManager.ApplyExplosiveDamage(this, currentSmashPosition, _physicsCastData.SphereRadius, damage, (int)DamageSourceType.MonsterSmash, OwningBaseUnit);

                yield return new WaitForSeconds(_smashDelay);
            }
        }
        
        /// <summary>
        /// With defaults and no remote delay, the first wait is 0.8 s; each rock rises 0.2 s before
        /// its hit and each crack segment triggers on the hit (1.0, 1.4, 1.8 s). The loop ends at
        /// 2.0 s and the lifetime wait adds 1.0 s, so the out animations start at _smashLifetime, 3
        /// s.
        /// </summary>
        private IEnumerator SmashFx()
        {
            // The effects, like damage, use the position and direction from before the delay.
            var forward = OwningBaseUnit.transform.forward;
            var from = OwningBaseUnit.transform.position;

            yield return new WaitForSeconds(_initialDelay - GetActivationRemoteDelay() - _rockFormationPretriggerDuration);

            // Detaching leaves the rocks and crack in world space where the smash landed while the
            // monster moves on.
            SetAnimatorsParent(null);
            _crackAnimator.transform.position = from;
            _crackAnimator.transform.localScale = Vector3.one * TotalSmashLength;
            _crackAnimator.transform.rotation = _smashRotation;

            for (var smashIndex = 0; smashIndex < _smashAmount; smashIndex++)
            {
                var position = GetSmashPosition(smashIndex, from, forward);

                // Trigger rock formation animations
                var rockFormationAnimator = HandleRockFormationAnimation(smashIndex, position);
                // Shakes run only when the local player has a unit; the first is centred on the
                // rock, the second on this ability's transform.
                if (PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null)
                {
                    MonoSingleton<CameraShake>.instance.ShakeByDistance(rockFormationAnimator.transform, _shakeForce, _maxShakeDistance);
                }
                yield return new WaitForSeconds(_rockFormationPretriggerDuration);
                // Trigger crack animations
                HandleCrackAnimation(smashIndex);
                if (PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit)
                {
                    MonoSingleton<CameraShake>.instance.ShakeByDistance(transform, _shakeForce, _maxShakeDistance);
                }
                yield return new WaitForSeconds(_smashDelay - _rockFormationPretriggerDuration);
            }

            yield return new WaitForSeconds(_smashLifetime - _initialDelay - _smashDelay * _smashAmount + _rockFormationPretriggerDuration);

            // The same first _smashAmount rock animators raised in the loop.
            for (var i = 0; i < _smashAmount; i++)
            {
                _rockFormationAnimators[i].TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Out]);
            }

            _crackAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Out]);

            yield return new WaitForSeconds(_maxOutAnimationDuration);

            SetAnimatorsParent(_animatorOriginalParent);
        }

        private Animator HandleRockFormationAnimation(int smashIndex, Vector3 currentSmashPosition)
        {
            var rockFormationAnimator = _rockFormationAnimators[smashIndex];
            rockFormationAnimator.transform.position = currentSmashPosition;
            rockFormationAnimator.transform.rotation = _smashRotation;
            rockFormationAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.In]);

            return rockFormationAnimator;
        }

        /// <summary>
        /// Only smash indices 0 to 2 have crack triggers; any other index logs an error.
        /// </summary>
        private void HandleCrackAnimation(int smashIndex)
        {
            var crackAnimation = 0;

            switch (smashIndex)
            {
                case 0:
                    crackAnimation = AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.SmashCrack1];
                    break;

                case 1:
                    crackAnimation = AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.SmashCrack2];
                    break;

                case 2:
                    crackAnimation = AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.SmashCrack3];
                    break;

                default:
                    Debug.LogErrorFormat("Smash FX got out of range smash index (length: {0}, requested index: {1})", _smashAmount, smashIndex);
                    break;
            }

            _crackAnimator.TrySetTrigger(crackAnimation);
        }

        private void SetAnimatorsParent(Transform parent)
        {
            for (var i = 0; i < _rockFormationAnimators.Length; i++)
            {
                var animator = _rockFormationAnimators[i];
                animator.transform.SetParent(parent);
            }
            _crackAnimator.transform.SetParent(parent);
        }
        
        protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
        {
            if (!isServer)
            {
                return;
            }

            StartCoroutine(SmashDamage());
        }

        protected override void ActivateClientEffects(PlayerInputCommandInput input)
        {
            OwningBaseUnit.ModelAnimator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Smash]);
            // Stored before SmashFx starts so the effects face the way the model faced at
            // activation.
            _smashRotation = OwningBaseUnit.Model.transform.rotation;
            StartCoroutine(SmashFx());
        }

        /// <summary>
        /// Index i lies CastDistanceFromOrigin + i * _interSmashDistance along forward from
        /// position.
        /// </summary>
        private Vector3 GetSmashPosition(int smashIndex, Vector3 position, Vector3 forward)
        {
            return position + forward * (_physicsCastData.CastDistanceFromOrigin + smashIndex * _interSmashDistance);
        }
        
        /// <summary>
        /// Without an OwnerMonster each hit deals a flat 1; otherwise Damage scaled by 1 - index *
        /// decay.
        /// </summary>
        private float GetSmashDamage(int smashIndex)
        {
            return OwnerMonster == null ? 1 : (1 - smashIndex * _smashDamageDecay) * Damage;
        }

        /// <summary>
        /// Draws the hits from this transform with alpha equal to each hit's share of Damage, so
        /// later smashes look fainter; the cast data is fetched here since Start does not run in
        /// edit mode.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            _physicsCastData = GetComponent<PhysicsCastData>();

            for (var i = 0; i < _smashAmount; i++)
            {
                var position = GetSmashPosition(i, transform.position, transform.forward);
                var damage = GetSmashDamage(i);
                Gizmos.color = new Color(1.0f, 0.0f, 0.0f, damage / Damage);
                Gizmos.DrawSphere(position, _physicsCastData.SphereRadius);
            }
        }
    }
}
