using System;

using Assets.Scripts.Abilities;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;

using UnityEngine;
using UnityEngine.Networking;

using Beebyte.Obfuscator;

using Newtonsoft.Json;


namespace Assets.Scripts.Weapons
{
    /// <summary>
    /// Weapon logic class
    /// </summary>
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class BaseWeapon : BaseDamageAbility
    {
        /// <summary>
        /// Event fired on any type of firing - including continous and other later added modes
        /// </summary>
        public event Action WeaponFired;
        /// <summary>
        /// Event fired only on weapon hit (fire release)
        /// </summary>
        public event Action WeaponFireHit;

        /// <summary>
        /// The speed of the projectile
        /// </summary>
        [SerializeField] [Tooltip("The speed of the projectile")] [JsonProperty]
        private float _fireSpeed;

        // weapon shake constants
        private const float WEAPON_FIRE_SHAKE_INTENSITY_DIVISOR = 100f;
        /// <summary>
        /// Shake constants are declared here and not read in this class.
        /// </summary>
        private const float WEAPON_FIRE_SHAKE_DECAY = 0.006f;

        protected BaseWeaponModel BaseWeaponModel { get { return BaseAbilityModel as BaseWeaponModel; } }

        /// <summary>
        /// The transform in which the projectile is spawned
        /// NOT cached through OnDestroy
        /// </summary>
        public virtual Transform FiringPoint
        {
            get
            {
                // With no weapon model, projectiles fire from the weapon's own transform.
                if (BaseWeaponModel == null) return transform;

                return BaseWeaponModel.FiringPoint;
            }
        }

        public virtual float FireSpeed
        {
            get { return _fireSpeed; }
        }

        protected override void ActivateClientEffects(PlayerInputCommandInput input)
        {
            // Muzzle effects only play for the local player's own unit.
            if (OwningBaseUnit == null || !OwningBaseUnit.IsMine) return;

            if (BaseWeaponModel != null)
                BaseWeaponModel.ActivateMuzzleParticleSystems(0f);
        }

        /// <summary>
        /// The actual weapon logic
        /// </summary>
        protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
        {
            FireWeapon(isFirstExecution, input);
        }

        /// <summary>
        /// SafeInvoke is called whether or not the events have subscribers.
        /// </summary>
        public void InvokeWeaponFired() { WeaponFired.SafeInvoke(true); }
        public void InvokeWeaponHit() { WeaponFireHit.SafeInvoke(true); }

        /// <summary>
        /// Subscribers are dropped on destroy so late projectile callbacks reach no stale handler.
        /// </summary>
        private void OnDestroy()
        {
            WeaponFired = null;
            WeaponFireHit = null;
        }

        protected virtual Vector3 FirePosition { get { return FiringPoint.position; } }

        protected virtual Quaternion FireRotation { get { return FiringPoint.rotation; } }

        protected virtual Vector3 FireForwardDirection { get { return FiringPoint.forward; } }

        /// <summary>
        /// The weapons' version of 'Activate Logic', called from PlayerControllerBase's Shoot function
        /// </summary>
        protected abstract void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input);
    }
}
