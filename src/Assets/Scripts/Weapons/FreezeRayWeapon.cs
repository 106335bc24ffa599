/*
 * Extends the flamethrower's damage handling so that each damage call also passes a stacking slow
 * to the hit unit, with a per-hit step, a duration and a cap on the total.
 */
using Assets.Scripts.Utils;

namespace Assets.Scripts.Weapons
{
    using Beebyte.Obfuscator;

    using UnityEngine;

    using Newtonsoft.Json;
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class FreezeRayWeapon : FlamethrowerWeapon
    {
        [JsonProperty][SerializeField][Tooltip("The maximum slow this ability will apply")][Range(0, 1)]
        private float _maxFreezeValue=0.5f;
        [JsonProperty][SerializeField][Tooltip("The amount of slowness to add on every damage tick")][Range(0,1)]
        private float _freezeAmount=0.01f;
        [JsonProperty][SerializeField][Tooltip("The duration of slowness added to on every damage tick")][Range(0,5)]
        private float _freezeDuration=0.2f;

        protected override void DamageLogic(Damageable hitDamageable)
        {
            base.DamageLogic(hitDamageable);

            // A cap or step of 0 or less turns the slow off, but base damage has already been
            // applied above, so damage always happens.
            if (_maxFreezeValue <= 0 || _freezeAmount <= 0) return;

            BaseUnit hitUnit = hitDamageable.BaseUnit;

            // Damageables with no unit take damage only and get no slow.
            if (hitUnit == null) return;

            Assets.Scripts.Utils.AbilityUtil.ApplyAbilityFreezeEffectOnEnemy(
                OwningBaseUnit,
                hitUnit,
                this,
                _freezeAmount,
                _freezeDuration,
                _maxFreezeValue);
        }
    }
}
