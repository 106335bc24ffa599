using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;

using UnityEngine;
using UnityEngine.Networking;

using Beebyte.Obfuscator;

namespace Assets.Scripts.Weapons
{
    /// <summary>
    /// Fire looks up NetworkConnectionDataControl on the server, so every projectile prefab must
    /// carry it.
    /// </summary>
    [RequireComponent(typeof(NetworkConnectionDataControl))]
    public abstract class BaseProjectile : NetworkBehaviour
    {
        /// <summary>
        /// target sync var received by the clients to calculate the final transform 
        /// </summary>
        [SyncVar] protected Vector3 _targetSyncVar;

        /// <summary>
        /// Should any object get spawned on the server on explosion (AoE damager, etc)
        /// </summary>
        protected GameObject ExplosionServerGameobject;

        /// <summary>
        /// Whether or not the projectile has exploded
        /// </summary>
        private bool _didExplode;

        /// <summary>
        /// is the projectile being predicted locally?
        /// </summary>
        protected bool _isLocalProjectile;

        /// <summary>
        /// The effect type spawned on explosion
        /// </summary>
        [SerializeField] protected EffectType _explosionEffectType;

        /// <summary>
        /// Lifetime particle system - detached and stopped when the projectile is destroyed
        /// </summary>
        [SerializeField] [Tooltip("Lifetime particle system - detached and stopped when the projectile is destroyed")]
        private ParticleSystem _lifetimeParticleSystem;

        /// <summary>
        /// Should any object get spawned on the server on explosion (AoE damager, etc)
        /// </summary>
        [SerializeField] [Tooltip("Should any object get spawned on the server on explosion (AoE damager, etc)")]
        private GameObject _explosionServerSpawnPrefab;

        [SerializeField] [Tooltip("Explosion position Y is set to this value if it is smaller than it")]
        protected float _minimumExplosionPositionY;

        #region Projectile arch fields

        /// <summary>
        /// Time that needs to pass before speeding the projectile up - sent by the weapon
        /// </summary>
        protected float SpeedUpTime { get; set; }

        #endregion

        /// <summary>
        /// The unit that fired the projectile
        /// NOT cached through OnDestroy
        /// </summary>
        protected BaseUnit BaseUnit { get; private set; }

        /// <summary>
        /// The weapon the projectile got fired from
        /// NOT cached through OnDestroy
        /// </summary>
        protected BaseProjectileWeapon Weapon { get; private set; }

        protected NetworkConnection OwnerNetworkConnection { get; private set; }

        protected ParticleSystem LifetimeParticleSystem { get { return _lifetimeParticleSystem; } }
        private const float DETACHED_SYSTEMS_DESTROY_TIME = 5f;

        /// <summary>
        /// Clients run their explosion effects when the server destroys the networked object, even
        /// if Explode never ran locally.
        /// </summary>
        public override void OnNetworkDestroy()
        {
            base.OnNetworkDestroy();
            HandleExplosionEffects();
        }

        protected virtual void Explode(Collider other = null)
        {
            // DidExplode sets the flag as it checks it, so a second hit or call does nothing;
            // later steps run at most once per projectile.
            if (DidExplode()) return;

            // Visuals finish before the Weapon null check, so effects still play when the firing
            // weapon was destroyed mid-flight.
            ClientVisualFinalization();

            //weapon could actually get destroyed while this is still in the air
            //that can crash the game
            if (Weapon == null) return;

            // A hit with a collider keeps its real position; only timeouts or hits without a
            // collider lift the height to the minimum.
            Vector3 explosionPosition = transform.position;

            // the explosion height is only clamped when no collider was hit
            if (other == null)
                explosionPosition = ModifyExplosionPosition(transform.position);

            // Damage, radius, mask and curve are read from the weapon at explosion time, so
            // extension multipliers applied after firing still count.
            ExplosionLogic(explosionPosition, Weapon.BlastRadius, Weapon.Damage, Weapon.DamageLayerMask, BaseUnit,
                Weapon.DamageFulloffCurve);
            HandleExplosionServerSide(explosionPosition, Weapon.BlastRadius);

            // Only the server destroys the networked object; client copies are deactivated and
            // removed in ClientVisualFinalization.
            FinalizeDestruction();
        }

        /// <summary>
        /// Modifies explosion position - used to limit the minimum explosion position y
        /// </summary>
        private Vector3 ModifyExplosionPosition(Vector3 originalPosition)
        {
            // Raises the point to the minimum and never lowers it, e.g. y=-2 with minimum 0.5
            // gives 0.5, while y=3 stays 3.
            originalPosition.y = Mathf.Max(originalPosition.y, _minimumExplosionPositionY);
            return originalPosition;
        }

        /// <summary>
        /// Returns if the projectile exploded - if it did not, sets the variable to true
        /// </summary>
        protected bool DidExplode()
        {
            if (_didExplode) return true;

            _didExplode = true;
            return false;
        }

        /// <summary>
        /// Runs for locally predicted projectiles and on clients; a dedicated server skips it and
        /// leaves removal to FinalizeDestruction.
        /// </summary>
        protected virtual void ClientVisualFinalization()
        {
            if (!_isLocalProjectile && !isClient) return;

            HandleExplosionEffects();
            // The object is hidden at once but destroyed after the detach delay, the same delay
            // given to detached particle systems.
            gameObject.SetActive(false);

			Destroy(gameObject, DETACHED_SYSTEMS_DESTROY_TIME);
        }

        /// <summary>
        /// Hit logic - checks for affected targets and deals damage if needed
        /// Called from Explode
        /// </summary>
        protected void ExplosionLogic(Vector3 position, float blastRadius, float damage,
            LayerMask damageLayerMask, BaseUnit owner,
            AnimationCurve damageFulloffCurve)
        {
            // This is important for the clients to not add the damage locally
            if (!isServer)
            {
                // Clients only apply damage for their own unit's projectile, so each explosion is
                // not damaged again by every client.
                if (BaseUnit == null || !BaseUnit.IsMine) return;
            }

            if (DamageManager.ApplyExplosiveDamage(Weapon, position, blastRadius, damage, (int)damageLayerMask, owner,
                damageFulloffCurve))
                Weapon.InvokeWeaponHit();
        }

        /// <summary>
        /// Must be called right after Instantiate, before Explode can run, because Explode and
        /// ExplosionLogic read Weapon and BaseUnit.
        /// </summary>
        public void Fire(BaseProjectileWeapon weapon, NetworkConnection ownerNetworkConnection,
            BaseUnit ownerBaseUnit)
        {
            // Any instance created away from the server is treated as a client-side prediction.
            _isLocalProjectile = !isServer;

            Weapon = weapon;
            BaseUnit = ownerBaseUnit;
            OwnerNetworkConnection = ownerNetworkConnection;

            Weapon.InvokeWeaponFired();

            // Because speed up time is there because of lag compensation
            // and we don't have any for others except our owner -  only set this if it's not null
            if (ownerNetworkConnection != null)
            {
                // Speed-up delay is 1.1 times the owner's round trip, e.g. 0.2 s round trip gives
                // 0.22 s.
                SpeedUpTime = NetworkUtil.GetRoundTripTimeInSeconds(ownerNetworkConnection) * 1.1f;
            }

            FireProjectile();
        }

        protected abstract void FireProjectile();

        /// <summary>
        /// Called from Colliding logic and destroy
        /// </summary>
        [ClientCallback]
        private void HandleExplosionEffects()
        {
            // Dedicated server can't handle this
            if(!NetworkClient.active)
                return;

            // Plasma ball explosions drop the lifetime system at once; every other type lets it
            // fade out detached.
            StopAndDetatchParticleSystem(_lifetimeParticleSystem, _explosionEffectType == EffectType.PlasmaBallExplosion);
        }

        private void StopAndDetatchParticleSystem(ParticleSystem system, bool destroyInstant)
        {
            if (system == null) return;
            if (destroyInstant)
            {
                Destroy(system.gameObject);
                return;
            }
            
            // Stopped and unparented before destruction so existing particles live on for a few
            // seconds after the projectile is gone.
            system.Stop(true);
            system.transform.SetParent(null);

            Destroy(system.gameObject, DETACHED_SYSTEMS_DESTROY_TIME);
        }

        protected virtual void HandleExplosionServerSide(Vector3 transformPosition, float blastRadius)
        {
            if (!isServer) return;

            TrySpawnExplosionGameobject(transformPosition);
            SpawnRemoteEffect(transformPosition, blastRadius);
        }

        protected void FinalizeDestruction()
        {
            if (!isServer) return;

            gameObject.SetActive(false);
            NetworkServer.Destroy(gameObject);
        }

        [Server]
        private void SpawnRemoteEffect(Vector3 transformPosition, float blastRadius)
        {
            if (EffectManager.Instance == null) return;
            // A missing weapon or owner sends a default net id, so clients still get the effect
            // with no shooter.
            var shooterNetId = Weapon && Weapon.OwningBaseUnit ? Weapon.OwningBaseUnit.netId : default(NetworkInstanceId);

            EffectManager.Instance.PlayEffectOnClients(_explosionEffectType, transformPosition, blastRadius, default(float),
                shooterNetId);
        }

        [Server]
        protected virtual void TrySpawnExplosionGameobject(Vector3 transformPosition)
        {
            if (_explosionServerSpawnPrefab == null) return;

            // Bound to the firing unit and activated before NetworkServer.Spawn, so clients
            // receive it already set up.
            ExplosionServerGameobject = Instantiate(_explosionServerSpawnPrefab, transformPosition, Quaternion.identity);

            var playerOwnedServerObject = ExplosionServerGameobject.GetComponent<PlayerOwnedServerObject>();

            if (playerOwnedServerObject != null)
                playerOwnedServerObject.Bind(BaseUnit);

            ExplosionServerGameobject.SetActive(true);

            // Prefabs without a NetworkIdentity stay server-only.
            if (ExplosionServerGameobject.GetComponent<NetworkIdentity>() != null)
                NetworkServer.Spawn(ExplosionServerGameobject);
        }

        public Vector3 Network_targetSyncVar
        {
            get { return _targetSyncVar; }
            set { SetSyncVar(value, ref _targetSyncVar, 1u); }
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            if (forceAll)
            {
                writer.Write(_targetSyncVar);
                return true;
            }
            bool result = false;
            if ((base.syncVarDirtyBits & 1u) != 0)
            {
                if (!result)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    result = true;
                }
                writer.Write(_targetSyncVar);
            }
            if (!result)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return result;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (initialState)
            {
                _targetSyncVar = reader.ReadVector3();
                return;
            }
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 1) != 0)
            {
                _targetSyncVar = reader.ReadVector3();
            }
        }
    }
}
