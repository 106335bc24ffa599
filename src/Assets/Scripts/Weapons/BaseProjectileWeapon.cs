/*
 * Fires by instantiating a projectile prefab and handing itself to it, so the projectile reads
 * damage, blast radius, layer mask and falloff curve back from this weapon when it explodes. After
 * Start, an ability-registration callback on the owning unit stores any ProjectileWeaponExtension,
 * and from then on Damage, FireSpeed, BlastRadius and the prefab are scaled or replaced by it.
 * FireWeapon decides who creates the projectile: the server on every first execution, and a client
 * only for its own unit and only when client-side creation is switched on. Only the server then
 * network-spawns the instance.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;

using UnityEngine;
using UnityEngine.Networking;

using Beebyte.Obfuscator;

using Newtonsoft.Json;


namespace Assets.Scripts.Weapons
{
    /// <summary>
    /// For weapons that spawn a specific projectile type - this means that this weapon spawns rockets, bullets or slugs being the whole item it
    /// </summary>
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class BaseProjectileWeapon : BaseWeapon
    {
        /// <summary>
        /// Projectile that's to be spawned upon firing
        /// </summary>
        [SerializeField] private BaseProjectile _projectilePrefab;

        /// <summary>
        /// Blast radius of the projectile explosion
        /// </summary>
        [SerializeField] [JsonProperty] [Tooltip("Blast radius of the projectile explosion")]
        private float _blastRadius;

        /// <summary>
        /// Layers that can be damaged
        /// </summary>
        [SerializeField]
        [JsonProperty]
        [Tooltip("What layers should this projectile damage on explosion")]
        private LayerMask _damageLayerMask;

        /// <summary>
        /// Whether or not should we serialize the projectile on client - if one has a faster firing rate than the time needed to create the gameobject - false
        /// </summary>
        [SerializeField]
        [JsonProperty]
        [Tooltip("Should we serialize the projectile on client")]
        private bool _shouldClientSerializeProjectile = true;

        #region Difficulty

        /// <summary>
        /// Should the projectile use damage falloff
        /// </summary>
        [Header("Damage falloff")] [SerializeField]
        [Tooltip("Wheter or not the projectile explosion has damage falloff")]
        [JsonProperty]
        private bool _hasDamageFalloff = true;

        /// <summary>
        /// Damage falloff curve of the projectile splash damage
        /// </summary>
        [SerializeField] [Tooltip("Projectile damage falloff curve by distance (0 time = direct hit, 1 = completely at edge of blast")] [JsonProperty]
        private AnimationCurve _damageFulloffCurve = AnimationCurve.Linear(0, 1f, 1f, 0f);

        protected BaseProjectileWeapon() { }

        #endregion

        /// <summary>
        /// With an extension, base damage is multiplied; for example, a base of 40 with
        /// DamageMultiplier 1.5 gives 60.
        /// </summary>
        public override float Damage
        {
            get
            {
                if (Extension != null)
                    return base.Damage * Extension.DamageMultiplier;

                return base.Damage;
            }
        }

        public override float FireSpeed
        {
            get 
            {
                if (Extension != null)
                    return base.FireSpeed * Extension.FireSpeedMultiplier;

                return base.FireSpeed;
            }
        }

        protected bool ShouldClientSerializeProjectile
        {
            get { return _shouldClientSerializeProjectile; }
        }

        /// <summary>
        /// Scales this class's own _blastRadius, not a base value; for example, 4 with
        /// BlastRadiusMultiplier 2 gives 8.
        /// </summary>
        public float BlastRadius
        {
            get
            {
                if (Extension != null)
                    return _blastRadius * Extension.BlastRadiusMultiplier;

                return _blastRadius;
            }
        }

        public LayerMask DamageLayerMask
        {
            get { return _damageLayerMask; }
        }

        protected BaseProjectile ProjectilePrefab
        {
            get
            {
                // The extension replaces the prefab only when it supplies one; otherwise the
                // serialized prefab stays in use.
                if (Extension != null && Extension.ProjectilePrefab != null)
                    return Extension.ProjectilePrefab;

                return _projectilePrefab;
            }
        }

        public AnimationCurve DamageFulloffCurve
        {
            get
            {
                // When falloff is turned off, the projectile passes a null curve to the
                // explosive-damage call instead of the configured curve.
                if(!_hasDamageFalloff)
                    return null;

                return _damageFulloffCurve;
            }
        }

        protected override void Start()
        {
            base.Start();

            // Without an owning unit no extension can ever register, so every getter above returns
            // unscaled values.
            if (OwningBaseUnit != null)
            {
                OwningBaseUnit.AbilityRegisteredHandler(AbilityRegisteredHandler);
            }
        }

        /// <summary>
        /// Abilities that are not projectile extensions are ignored, and a later extension replaces
        /// an earlier one.
        /// </summary>
        private void AbilityRegisteredHandler(BaseAbility baseAbility, int index)
        {
            var weaponExtension = baseAbility as ProjectileWeaponExtension;
            if (weaponExtension == null) return;

            Extension = weaponExtension;
        }

        protected ProjectileWeaponExtension Extension { get; private set; }

        protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input)
        {
            // A client stops here when client-side creation is disabled; the server copy alone
            // then exists.
            if (!isServer && !ShouldClientSerializeProjectile) return;
            // Repeated executions never spawn. On a client, other players' weapons are also
            // skipped, but a weapon with no owner still passes.
            if (!isFirstExecution || (!isServer && OwningBaseUnit != null && !OwningBaseUnit.IsMine)) return;

            // A null connection makes the projectile skip setting its lag-compensation
            // SpeedUpTime.
            NetworkConnection ownerNetworkConnection = OwningBaseUnit == null ? null : OwningBaseUnit.GetNetworkConnection();

            InstansiateProjectile(ownerNetworkConnection);
        }

        protected virtual void InstansiateProjectile(NetworkConnection ownerNetworkConnection)
        {
            var projectile = (BaseProjectile)Instantiate(ProjectilePrefab, FirePosition, FireRotation);
            // Fire runs before the network spawn, so the projectile's local-prediction flag is
            // already set from isServer.
            projectile.Fire(this, ownerNetworkConnection, OwningBaseUnit);

            // A client-made instance stays a local, unspawned copy and is never registered with
            // the network.
            if(!isServer) return;

            projectile.GetComponent<NetworkConnectionDataControl>().Setup(true, new[] { ownerNetworkConnection });
            NetworkServer.Spawn(projectile.gameObject);
        }
    }
}
