/*
 * Instant-hit weapon that settles each shot with one raycast from the firing point. FireWeapon
 * runs the hit test inside lag compensation; the server and the owning client apply damage through
 * FireLogic, while clients draw pooled bullet trails and ricochet effects through FireFx. Optional
 * scatter turns a helper child of the firing point by a random yaw inside the scatter cone, and
 * FireForwardDirection reads that helper, so the raycast and the effects both follow it. Effect
 * pools are built in Start only on clients, and the helper is built in Awake only for a positive
 * scatter angle.
 */
namespace Assets.Scripts.Weapons
{
    using Assets.Scripts.Utils;
    using Assets.Scripts.Utils.ObjectPool;

    using UnityEngine;

   
    using Beebyte.Obfuscator;
    using Assets.Scripts.Managers;
    using Assets.Scripts.FX;
    using Newtonsoft.Json;

    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class HitscanWeapon : BaseWeapon
    {
        #region Private member data

        [SerializeField]
        private BaseBulletTrail _bulletTrailPrefab;

        [SerializeField]
        private BaseEffect _ricochetPrefab;

        /// <summary>
        /// When set, CheckFireHit turns the scatter helper before casting, so the hit test also
        /// uses a scattered direction and not only the effects.
        /// </summary>
        [JsonProperty]
        [SerializeField]
        private bool _emulateServerScatter;

        [JsonProperty]
        [Tooltip("Maximum fire range for the weapon")]
        [SerializeField]
        protected float _firingRange;
        

        /// <summary>
        /// Bullet trails start up to this distance along or behind the fire direction, which
        /// spreads several trails drawn for the same shot.
        /// </summary>
        [SerializeField]
        [Range(0, 10)]
        [Tooltip("The forward offset magnitude on bullet fx (this gives a more natural look when shooting multiple bullets per frame")]
        private float _bulletForwardOffsetMagnitude = 0;

        [SerializeField]
        [JsonProperty]
        [Tooltip("Wheter or not the weapon has damage falloff")]
        private bool _hasDamageFalloff = false;

        /// <summary>
        /// Pools are built only on clients that have the matching prefab set, and otherwise stay
        /// null.
        /// </summary>
        private ObjectPool<BaseBulletTrail> _bulletObjectPool;

        private ObjectPool<BaseEffect> _ricochetObjectPool;

        /// <summary>
        /// Child of FiringPoint, created in Awake only when the scatter angle is above 0; while it
        /// is null, scatter is off.
        /// </summary>
        private Transform _scatterFireTransform;
        #endregion

        #region Property

        protected override Vector3 FireForwardDirection
        {
            get
            {
                if (_scatterFireTransform != null)
                {
                    return _scatterFireTransform.forward;
                }

                return base.FireForwardDirection;
            }
        }

        public float FiringRange
        {
            get { return _firingRange; }
            set { _firingRange = value; }
        }
        #endregion

        #region Private member data

        [Range(0, 90)]
        [JsonProperty]
        [SerializeField]
        [Tooltip("The angle of the fire shooting cone")]
        private float _fireScatterAngle = 10f;

        /// <summary>
        /// Each logic shot draws this many trails, all ending at the same hit point, while damage
        /// is applied once.
        /// </summary>
        [Range(1, 30)]
        [Tooltip("How many bullets to generate per logic firing instance")]
        [SerializeField]
        private int _bulletsPerFireInstance = 1;

        [SerializeField]
        [Tooltip("Indicates if bullet fx forward offset should be random, or fixed on every 2nd bullet")]
        private bool _isRandomOffset = true;

        [JsonProperty]
        [SerializeField]
        [Tooltip("Hit damage falloff curve by distance from weapon (0 time = immediate proximity, 1 = fartest range")]
        private AnimationCurve _damageFalloff = AnimationCurve.Linear(0, 1, 1, 0.5f);

        [JsonProperty]
        [Tooltip("The layer mask to raycast for collisions when firing")]
        [SerializeField]
        private LayerMask _collisionLayerMask = Masks.BulletCollisions;
        #endregion

        #region Protected Methods

        protected override bool ShouldLagCompensate { get { return true; } }

        protected override void FireWeapon(bool isFirstExecution, Networking.V2.Player.PlayerInputCommandInput input)
        {
            // The server always raises the fired event; a client acts only on the first execution
            // of an input, so later runs of the same input neither redraw effects nor reapply
            // damage.
            if (isServer)
            {
                InvokeWeaponFired();
            }
            else if (isClient && !isFirstExecution)
            {
                return;
            }

            LagCompensateAction(input, delegate(bool didCompensate)
            {
                Vector3 hitPosition;
                Damageable hitDamageable;
                Vector3 hitFaceNormal;

                bool didHit = CheckFireHit(didCompensate, out hitPosition, out hitDamageable, out hitFaceNormal);
                
                if (!didHit)
                {
                    if (isClient)
                    {
                        // On a miss hitPosition is Vector3.zero, which SingleBulletFx replaces
                        // with the point at full firing range.
                        FireFx(hitPosition); // To the end of the weapon range
                    }
              
                    return;
                }

                if (isClient)
                {
                    FireFx(hitPosition, hitDamageable, hitFaceNormal);
                }

                // Damage runs on the server and on the owning client, while other clients only see
                // effects; FireLogic ignores hits with no Damageable.
                if (isServer || ((OwningBaseUnit != null) && isClient && OwningBaseUnit.IsMine))
                {
                    FireLogic(hitDamageable);
                }
            });
        }
        

        protected virtual bool CheckFireHit(bool didLagCompensate, out Vector3 hitPosition, out Damageable hitDamageable, out Vector3 hitFaceNormal)
        {
            hitDamageable = null;
            if (_emulateServerScatter)
            {
                ScatterLogic();
            }

            RaycastHit hit;
            if (RaycastWeapon(
                FirePosition, 
                FireForwardDirection, 
                _firingRange * (!didLagCompensate ? 1f : 1.1f), 
                out hit))
            {
                // Geometry without a Damageable still counts as a hit with hitDamageable null, so
                // hit effects play but FireLogic deals no damage.
                hitDamageable = hit.transform.GetComponent<Damageable>();

                hitPosition = hit.point;
                hitFaceNormal = hit.normal;
                return true;
            }

            hitPosition = Vector3.zero;
            hitFaceNormal = Vector3.zero;
            return false;
        }

        protected bool RaycastWeapon(Vector3 position, Vector3 direction, float range, out RaycastHit hit)
        {
            return Physics.Raycast(new Ray(position, direction), out hit, range, _collisionLayerMask);
        }

        private void ScatterLogic()
        {
            // Scatter is skipped when the angle is 0 or no helper exists; Awake creates no helper
            // for angles of 0 or below.
            if (_fireScatterAngle.Equals(0) || (_scatterFireTransform == null))
            {
                return;
            }

            Vector3 newEuler = FiringPoint.localEulerAngles;

            float yAngle;

            // The owner's deterministic network random is preferred, with Unity's Random as the
            // fallback when there is no owner or generator; with angle 10 the yaw falls between -5
            // and 5 degrees.
            if ((OwningBaseUnit == null) || (OwningBaseUnit.DeterminsticNetworkRandom == null))
            {
                yAngle = Random.Range(-_fireScatterAngle / 2f, _fireScatterAngle / 2f);
            }
            else
            {
                yAngle = OwningBaseUnit.DeterminsticNetworkRandom.Range(-_fireScatterAngle / 2f, _fireScatterAngle / 2f);
            }

            newEuler.y = yAngle;

            _scatterFireTransform.localEulerAngles = newEuler;
        }

        public override float SoundVolumeMultiplier
        {
            get
            {
                return SoundManager.instance.FireSoundMultiplier;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            if (_fireScatterAngle <= 0)
            {
                return;
            }

            // Zero local offset and rotation, so without scatter the helper points exactly where
            // FiringPoint does.
            var scatterFireTransformGameObject = new GameObject("Scatter helper");

            _scatterFireTransform = scatterFireTransformGameObject.transform;
            _scatterFireTransform.SetParent(FiringPoint);
            _scatterFireTransform.localPosition = Vector3.zero;
            _scatterFireTransform.localRotation = Quaternion.identity;
        }

        protected override void Start()
        {
            base.Start();
            // Effect pools are created only on clients, and FireWeapon calls FireFx only on
            // clients.
            if (!isClient)
            {
                return;
            }

            if (_bulletTrailPrefab)
            {
                _bulletObjectPool = ObjectPool<BaseBulletTrail>.GetOrCreatePool(_bulletTrailPrefab);
            }

            if (_ricochetPrefab)
            {
                _ricochetObjectPool = ObjectPool<BaseEffect>.GetOrCreatePool(_ricochetPrefab);
            }
        }

        protected virtual void FireFx(Vector3 position, Damageable hitDamageable = null, Vector3 hitFaceNormal = default(Vector3))
        {   
            for (int i = 0; i < _bulletsPerFireInstance; i++)
            {
                SingleBulletFx(i, position, hitDamageable, hitFaceNormal);
            }
        }

        private void SingleBulletFx(int bulletMultiplierIndex, Vector3 position, Damageable hitDamageable = null, Vector3 hitFaceNormal = default(Vector3))
        {
            ScatterLogic();

            Vector3 hitPosition = position != Vector3.zero ? position : FirePosition + FireForwardDirection * _firingRange;

            // The pool is created in Start only when a trail prefab is set; without one no trail
            // is drawn.
            var bulletFx = _bulletObjectPool != null ? _bulletObjectPool.Get() : null;

            Vector3 offset;

            if (_isRandomOffset)
            {
                // Random mode moves each trail start up to the offset magnitude forward or back
                // along the fire direction.
                offset = FirePosition + FireForwardDirection * Random.Range(-1f, 1f) * _bulletForwardOffsetMagnitude;
            }
            else
            {
                // Fixed mode steps each trail start backward by index: with 3 bullets and
                // magnitude 1.5, bullets 0, 1 and 2 start 0, 0.5 and 1.0 behind the fire position.
                offset = FirePosition - FireForwardDirection * _bulletForwardOffsetMagnitude * (bulletMultiplierIndex % _bulletsPerFireInstance) / _bulletsPerFireInstance;
            }

            // Reflection is requested only for trails from an army unit seen on a peer that does
            // not own it.
            bool shouldReflectBullet = !isMine && OwningBaseUnit && OwningBaseUnit.Type.IsArmyUnitType();

            if (bulletFx != null)
            {
                bulletFx.Fire(offset, hitPosition, shouldReflectBullet);
            }
            
            // Ricochets play only for the local owner and only when the hit Damageable has no
            // unit; the effect faces the fire direction mirrored on the hit surface normal.
            if (isMine && hitDamageable != null && _ricochetObjectPool != null && hitDamageable.BaseUnit == null)
            {
                var ricochetEffect = _ricochetObjectPool.Get();

                ricochetEffect.transform.position = hitPosition;

                var inverseHitDirection = Vector3.Reflect(FireForwardDirection, hitFaceNormal);

                ricochetEffect.transform.rotation = Quaternion.LookRotation(inverseHitDirection);

                ricochetEffect.Play();
            }
        }

        protected virtual void FireLogic(Damageable hitDamageable)
        {
            if (hitDamageable == null)
            {
                return;
            }

            float damage = Damage;

            // Falloff passes the owner and target transforms, the base damage, the curve and the
            // firing range to the damage manager; the default curve falls linearly from 1 to 0.5.
            if (_hasDamageFalloff)
            {
                damage =  DamageManager.CalculateDamageFalloff(
                    OwningBaseUnit.transform,
                    hitDamageable.transform,
                    Damage,
                    _damageFalloff,
                    _firingRange);
            }

            if (DamageManager.ApplyDamage(this, OwningBaseUnit, hitDamageable, damage))
            {
                InvokeWeaponHit();
            }
        }

        private void OnDestroy()
        {
            Cleanup();
        }

        private void Cleanup()
        {
            if (_bulletObjectPool != null)
            {
                _bulletObjectPool.Clean();
            }
        }
        #endregion
    }
}
