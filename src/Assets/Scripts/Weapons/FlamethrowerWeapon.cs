/*
 * A weapon that damages everything inside a lag-compensated area cast each time it fires.
 * FireWeapon decides whether this peer runs FireLogic. FireLogic collects hit Damageables using
 * PhysicsCastData and the attack layer, then sends each one to DamageLogic, which can scale damage
 * by distance. The client effect methods toggle the owner's IsShooting animator bool, play or stop
 * the fire particle systems, and play loop sounds. While effects are active they also listen for
 * the owner's death so the effects stop with it.
 */
using System.Collections.Generic;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    // This is an flamethrower weapon's behavior
    [Beebyte.Obfuscator.Skip]
    [RequireComponent(typeof(PhysicsCastData))]
    [JsonObject(MemberSerialization.OptIn)]
    public class FlamethrowerWeapon : BaseWeapon
    {
        [SerializeField, Tooltip("Particle systems to activate along with ability activation")] 
        private ParticleSystem[] _fireEffects;
        [SerializeField, Tooltip("Hit damage falloff curve by distance from weapon (0 time = immediate proximity, 1 = fartest range")]
        [JsonProperty]
        private AnimationCurve _damageFalloff = AnimationCurve.Linear(0, 1f, 1, 0.5f);
        [JsonProperty, SerializeField] private LayerMask _attackLayer;
        [SerializeField, Tooltip("Wheter or not the weapon has damage falloff"), JsonProperty] private bool _hasDamageFalloff;

        private Coroutine _handleClientEffectsCoroutine;
        private PhysicsCastData _physicsCastData;

        protected override bool ShouldLagCompensate { get { return true; } }
        public PhysicsCastData PhysicsCastData { get { return _physicsCastData; } }
        public LayerMask AttackLayer { get { return _attackLayer; } }

        protected ParticleSystem[] FireEffects { get { return _fireEffects; } }

        protected override void Awake()
        {
            base.Awake();
            // Cached once here. The RequireComponent attribute ensures the component exists on
            // this object.
            _physicsCastData = GetComponent<PhysicsCastData>();
        }

        protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input)
        {
            // The server applies every execution. A client applies only the first execution of a
            // command, and only for its own unit.
            if (!isServer)
            {
                if (!isFirstExecution || OwningBaseUnit == null || !OwningBaseUnit.IsMine)
                    return;
            }

            FireLogic(input);
        }

        protected override void ActivateClientEffects(PlayerInputCommandInput input = null)
        {
            base.ActivateClientEffects(input);

            // Subscribing here means a dead owner stops the effects. The handler is removed first,
            // so repeated activations keep one subscription, which deactivation removes.
            OwningBaseUnit.Damageable.Died -= OnOwnerDied;
            OwningBaseUnit.Damageable.Died += OnOwnerDied;
            OwningBaseUnit.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.IsShooting], true);

            // With no fire effects configured, the method returns here, before the start-loop
            // sound.
            if (_fireEffects == null)
                return;

            foreach (var fireEffect in _fireEffects)
            {
                // Systems already playing are skipped so repeated activations do not restart them.
                // Play(true) includes child systems.
                if (fireEffect.isPlaying)
                    continue;

                fireEffect.Play(true);
            }

            TryPlaySound(AbilitySoundType.StartLoop);
        }

        private void OnOwnerDied(Damageable damageable)
        {
            DeactivateClientEffects();
        }

        protected override void DeactivateClientEffects()
        {
            base.DeactivateClientEffects();

            // This unhooks the death handler added on activation, so a later death does not
            // deactivate effects that are already off.
            OwningBaseUnit.Damageable.Died -= OnOwnerDied;
            OwningBaseUnit.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.IsShooting], false);

            if (_fireEffects == null)
                return;

            foreach (var fireEffect in _fireEffects)
            {
                if (!fireEffect.isPlaying)
                    continue;

                fireEffect.Stop(true);
            }

            TryPlaySound(AbilitySoundType.EndLoop);
        }

        // Contains its fire logic. This bit of code will spawn damage range, damage objects within that range.
        protected void FireLogic(PlayerInputCommandInput input)
        {
            List<Damageable> hitDamageables = null;
            // The cast runs inside the callback given to LagCompensateAction. hitDamageables is
            // read only after that call returns.
            LagCompensateAction(input, playerInput =>
            {
                hitDamageables = AOEWeaponUtil.GetValidHitDamageables(FirePosition, FireRotation, _physicsCastData, _attackLayer);
            });

            foreach (var attackedDamageable in hitDamageables)
                DamageLogic(attackedDamageable);
        }

        protected virtual void DamageLogic(Damageable hitDamageable)
        {
            // Apply damage based on falloff
            var damage = Damage;
            // Without falloff, every hit takes the full Damage. With falloff, the distance from
            // owner to target is passed along with the curve and the cast's actual range.
            if (_hasDamageFalloff)
            {
                damage = DamageManager.CalculateDamageFalloff(OwningBaseUnit.transform, hitDamageable.transform,
                    Damage, _damageFalloff, _physicsCastData.ActualRange);
            }

            // Apply damage to the hit object.
            DamageManager.ApplyDamage(this, OwningBaseUnit, hitDamageable, damage);
        }
    }
}
