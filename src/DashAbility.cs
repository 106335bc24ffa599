/*
 * Dash that waits _dashWarmup, then multiplies the unit's speed by _dashSpeedMultiplier for
 * _dashDuration and damages everything on the damage layers inside a box ahead of the unit that
 * spans the distance the dash will cover. Damage is computed on the server and on a client that
 * controls the unit. Client effects play the In animation at once, and the Out animation plus a
 * one-shot sound shortly before the dash ends.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using System.Collections;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
[Skip]
public class DashAbility : BaseDamageAbility {
    [SerializeField]
    [JsonProperty]
    private LayerMask _damageLayerMask;
    [JsonProperty]
    [Range(.05f, .5f)]
    [SerializeField]
    [Tooltip("How long should the unit be affected by the speed boost")]
    private float _dashDuration = 0.2f;
    [JsonProperty]
    [Range(2f, 20f)]
    [SerializeField]
    [Tooltip("How much should we speed up the unit by (multiply)")]
    private float _dashSpeedMultiplier = 10f;
    [Tooltip("Width of hit collider in dash")]
    [JsonProperty]
    [SerializeField]
    private float _dashDamageRadius = 3f;
    [JsonProperty]
    [SerializeField]
    [Tooltip("The warmup time of the jet dash")]
    private float _dashWarmup = 0.4f;
    [SerializeField]
    [Tooltip("How long before end of dash should the out animation trigger")]
    private float _outAnimationPreTriggerDuration = 0.33f;

    protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input) {
        StartCoroutine(TriggerDashDelayed(input));
    }

    private IEnumerator TriggerDashDelayed(PlayerInputCommandInput input) {
        yield return new WaitForSeconds(_dashWarmup);

        // The unit may have been removed during the warmup wait, in which case the dash is
        // dropped.
        if (OwningBaseUnit == null) {
            yield break;
        }

        OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.Speed, _dashDuration, _dashSpeedMultiplier);

        // Operator precedence groups this as isServer || (isClient && HasControl).
        if (isServer || isClient && OwningBaseUnit.HasControl) {
            // With the defaults and a movement speed of 5, the distance is 0.2 * 5 * 10 = 10, so
            // the box is centred 5 ahead of the unit and measures 3 wide by 10 long.
            float distance = _dashDuration * OwningBaseUnit.CalculatedMovementSpeed * _dashSpeedMultiplier;
            Collider[] colliders = null;
            LagCompensateAction(input, a => {
                colliders = PhysicsCastingUtil.BoxCast(OwningBaseUnit.transform.position + OwningBaseUnit.transform.forward * distance / 2f
                , OwningBaseUnit.transform.rotation, new Vector2(_dashDamageRadius, distance), _damageLayerMask);
            });

            if (colliders != null) {
                foreach (Collider collider in colliders) {
                    Damageable damageable = collider.GetComponent<Damageable>();
                    // Colliders without a Damageable are skipped.
                    if (damageable == null) {
                        continue;
                    }

                    DamageManager.ApplyDamage(this, OwningBaseUnit, damageable, Damage);
                }
            }
        }
    }

    protected override void ActivateClientEffects(PlayerInputCommandInput input) {
        StartCoroutine(TriggerDashAnimations());
    }

    private IEnumerator TriggerDashAnimations() {
        BaseAbilityModel.ActivateAnimation(AnimatorConsts.AnimatorParameterName.In);

        // With the defaults, the Out animation fires 0.2 + 0.4 - 0.33 = 0.27 s after the In
        // animation.
        yield return new WaitForSeconds(_dashDuration + _dashWarmup - _outAnimationPreTriggerDuration);

        TryPlaySound(AbilitySoundType.OneShot);
        BaseAbilityModel.ActivateAnimation(AnimatorConsts.AnimatorParameterName.Out);
    }
}
