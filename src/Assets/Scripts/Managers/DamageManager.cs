/*
 * Applies damage from abilities and explosions to Damageable targets, split between server and
 * client. The server, or a client whose damager IsMine, may simulate a hit; that client shows
 * blood and hit indication, and only the server changes life and records stats.
 * ApplyExplosiveDamage collects colliders in a sphere on the ground plane, optionally scales
 * damage by a falloff curve, and passes each target through ApplyDamage. On the server,
 * HandleDamage rolls variation and critical hits, applies dealt and received modifiers, clamps to
 * remaining life, credits shields and damages the target. If the target dies, it also triggers
 * ragdoll force, bonuses and kill registration.
 */
using System;
using System.Linq;
using Assets.Scripts.Abilities;
using Assets.Scripts.Bonus;
using Assets.Scripts.Networking;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Managers
{
    public static class DamageManager
    {
        /// <summary>
        /// A hit has a 1% chance to be doubled, rolled in HandleDamage after variation and the
        /// damager's modifier.
        /// </summary>
        private const float CRITICAL_HIT_DAMAGE_MULTIPLIER = 2f;
        private const float CRITICAL_HIT_CHANCE = 0.01f;
        /// <summary>
        /// Spread for the random roll in HandleDamage: 10% either side for army damagers, only
        /// upward for others.
        /// </summary>
        private const float DAMAGE_VARIATION_PERCENT = 0.1f;

        public static bool ApplyExplosiveDamage(BaseAbility ability, Vector3 blastCenterPosition, float blastRadius, float explosionDamage, int? damageMask = null,
                                                BaseUnit damager = null, AnimationCurve damageFalloffCurve = null)
        {
            if (blastRadius <= 0 || explosionDamage <= 0)
                return false;

            if (!ShouldSimulateDamage(damager))
                return false;

            // Flattening y here and for each target below measures the blast on the horizontal
            // plane; the sphere cast also uses the flattened center.
            blastCenterPosition.y = 0;
            var hitColliders = GetExplosionHitColliders(blastCenterPosition, blastRadius, damageMask ?? ~0);

            if (hitColliders == null || hitColliders.Length == 0)
                return false;

            var didDamageAnything = false;

            foreach (var hitCollider in hitColliders)
            {
                var target = hitCollider.GetComponent<Damageable>();
                if (target == null)
                    continue;

                var targetDamage = explosionDamage;

                if (damageFalloffCurve != null)
                {
                    var closestPointAtCenter = hitCollider.transform.position;
                    closestPointAtCenter.y = 0;
                    // E.g. radius 10 and a target 4 away: (10-4)/10 = 0.6 and radiusPercent 0.4,
                    // so the curve is read at 0 in the center and at 1 at the edge or beyond.
                    var radiusPercent = 1f - Mathf.Clamp01((blastRadius - Vector3.Distance(closestPointAtCenter, blastCenterPosition)) / blastRadius);
                    var evaluatedCurve = Mathf.Clamp01(damageFalloffCurve.Evaluate(radiusPercent));
                    // With a curve the damage is scaled by the curve value, so a curve value of 1
                    // deals explosionDamage. Without a curve, the base damage is dealt at any
                    // distance.
                    targetDamage = explosionDamage * evaluatedCurve;

                    // Zero curve values skip the target here rather than reaching the warning in
                    // IsDamageValid.
                    if (targetDamage <= 0)
                        continue;
                }

                // ApplyDamage is evaluated first so it runs for every target even after an earlier
                // one was damaged.
                didDamageAnything = ApplyDamage(ability, damager, target, targetDamage) || didDamageAnything;
            }

            return didDamageAnything;
        }

        public static Collider[] GetExplosionHitColliders(Vector3 blastCenterPosition, float blastRadius, int? damageMask = null)
        {
            return PhysicsCastingUtil.SphereCast(blastCenterPosition, blastRadius, damageMask ?? ~0);
        }

        public static bool ApplyDamage(BaseAbility ability, BaseUnit damager, Damageable target, float damage)
        {
            if (!ShouldSimulateDamage(damager))
                return false;

            // Dead or missing targets are refused, and army damagers never hurt objects carrying a
            // Building component.
            if (target == null || !target.IsAlive
                || damager != null && damager.IsArmy && target.GetComponent<Building>() != null)
                return false;

            if (!IsDamageValid(damager, target, damage))
                return false;

            // Runs before the server check, so a damager that IsMine on a client shows feedback
            // even though ApplyDamage then returns false there.
            HandleDamageIndicationClient(damager, target, damage);   

            if (!WelrenexNetworkManager.IsServer)
                return false;

            // damage is passed by ref, so HandleDamager records the final amount after variation,
            // modifiers and clamping, not the requested one.
            HandleDamage(ability, target, ref damage, damager);
            HandleDamager(ability, damager, damage, target);
            return true;
        }

        public static float CalculateDamageFalloff(Transform damager, Transform target, float baseDamage, AnimationCurve damageFalloffCurve, float range)
        {
            var distance = (damager.position - target.position).magnitude;
            // E.g. 5 units away at range 10 reads the curve at 0.5; unlike the explosion path the
            // result is not clamped.
            baseDamage *= damageFalloffCurve.Evaluate(distance/range);
            return baseDamage;
        }

        private static void TrySetRagdollValues(BaseAbility ability, Damageable target)
        {
            if (!WelrenexNetworkManager.IsServer
                || ability == null || ability.RagdollForceMultiplier <= 0)
                return;
            var targetUnit = target.GetComponent<BaseUnit>();
            if(targetUnit == null || targetUnit.Ragdoll == null)
                return;

            // Pushes from the ability toward the target, scaled by the multiplier, then offset by
            // RagdollForceAdd.
            targetUnit.Ragdoll.SetForce((target.transform.position - ability.transform.position).normalized * ability.RagdollForceMultiplier + ability.RagdollForceAdd);
        }

        private static bool ShouldSimulateDamage(BaseUnit damager)
        {
            // The server simulates every hit; a client only simulates hits by its own damager.
            return WelrenexNetworkManager.IsServer || (damager != null && damager.IsMine) ;
        }

        private static bool IsDamageValid(BaseUnit damager, Damageable target, float damage)
        {
            if (damage <= 0)
            {
                Debug.LogWarning(string.Format("Attempted to deal {0} damage. By '{1}' to '{2}'.", damage, damager == null ? "NO ONE" : damager.name,
                                               target.name));
                return false;
            }
            return true;
        }

        private static void HandleDamageIndicationClient(BaseUnit damager, Damageable target, float damage)
        {
            if(damager == null || !damager.isClient || !damager.IsMine)
                return;

            if(target.MonsterBlood != null)
            {
                var damageDirectionEmitted = new Vector3(damager.transform.position.x - target.transform.position.x, 0, damager.transform.position.z - target.transform.position.z);
                target.MonsterBlood.EmitBlood(damage, damageDirectionEmitted);
            }

            if (target.HitIndicationController != null)
                target.HitIndicationController.PlayIndication(0,  damage >= target.CurrentLife);
        }

        private static void HandleDamage(BaseAbility ability, Damageable target, ref float damage, BaseUnit damager)
        {
            if(damager != null)
            {
                // E.g. 50 damage rolls between 45 and 55 for an army damager and between 50 and 55
                // otherwise.
                damage = UnityEngine.Random.Range(damager.IsArmy ? damage * (1f - DAMAGE_VARIATION_PERCENT) : damage, damage * (1f + DAMAGE_VARIATION_PERCENT));
                damage = damage * damager.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.DamageDone);

                if (UnityEngine.Random.value <= CRITICAL_HIT_CHANCE)
                    damage *= CRITICAL_HIT_DAMAGE_MULTIPLIER;
            }

            var unit = target.GetComponent<BaseUnit>();
            if (unit != null)
                damage = damage * Mathf.Clamp(unit.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.DamageReceived), 0f, float.MaxValue);

            // Overkill is dropped: 30 damage on 12 life becomes 12, the amount that shields, stats
            // and target.Damage then receive.
            damage = Mathf.Clamp(damage, 0, target.CurrentLife);

            // The ragdoll force is set before target.Damage, while the target still counts as
            // alive.
            if (target.CurrentLife - damage <= 0)
                TrySetRagdollValues(ability, target);

            HandleEnergyShields(target, damage);
            HandleShieldAbsorbedDamage(target, damage);

            target.Damage(damage, false, ability != null ? ability.Type : AbilityType.None, damager);

            if(!target.IsAlive)
            {
                TryActivateBonus(damager, target);

                if(damager != null)
                    damager.RegisterDestructionCausedByUnit(ability, target);
            }
        }

        private static void HandleEnergyShields(Damageable target, float damage)
        {
            var energyShield = target.GetComponent<EnergyShield>();
            if (energyShield == null || energyShield.Owner == null)
                return;

            energyShield.Owner.RegisterDamageAbsorbed(energyShield.BaseAbility, damage);
        }

        private static void HandleShieldAbsorbedDamage(Damageable target, float damage)
        {
            if (target.BaseUnit == null || !target.IsInvulnerable)
                return;

            // An AffectingUnitId of 0 means there is no source unit to credit.
            var statesThatAffectShield = target.BaseUnit.UnitStates.Where(state => (state.Type == UnitStateType.Shielded || state.Type == UnitStateType.ShieldedBy) && state.AffectingUnitId != 0);

            foreach (var state in statesThatAffectShield)
            {
                // Resolves the network id on the server; sources no longer present are skipped.
                var affectingUnitGameObject = NetworkServer.FindLocalObject(new NetworkInstanceId(state.AffectingUnitId));
                if (affectingUnitGameObject == null)
                    continue;

                var affectingUnit = affectingUnitGameObject.GetComponent<BaseUnit>();
                if (affectingUnit == null)
                    continue;

                var affectingAbility = affectingUnit.GetAbilityByType(state.AffectingAbility);
                affectingUnit.RegisterDamageAbsorbed(affectingAbility, damage);
            }
        }

        private static void HandleDamager(BaseAbility ability, BaseUnit damager, float damage, Damageable target)
        {
            if(damager == null)
                return;

            damager.RegisterDamageCausedByUnit(ability, damage, target);
        }

        private static void TryActivateBonus(BaseUnit damager, Damageable target)
        {
            if(damager == null)
                return;

            // Every bonus on the destroyed target is handed to the damager's handler.
            var bonusScript = target.GetComponents<IBonus>();
            if(bonusScript == null || bonusScript.Length == 0)
                return;

            var bonusHandler = damager.GetComponent<IBonusHandler>();
            if(bonusHandler == null)
                return;

            foreach (var bonus in bonusScript)
                bonusHandler.ActivateBonus(bonus);
        }
    }
}
