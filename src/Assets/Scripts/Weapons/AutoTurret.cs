/*
 * Server-driven turret that picks an enemy inside a detection sphere and fires its equipped
 * ability at it every physics step. A server coroutine picks or drops the target every
 * _searchDelay seconds and publishes its network id through a sync var. Clients resolve that id in
 * a hook to set _currentTarget and aim the model. A second sync var carries the owning unit's id,
 * so clients can hand the same owner to the equipped ability. The turret's own Damageable dying
 * plays an explosion effect and destroys the object on the server.
 */
using System.Collections;
using Assets.Scripts.Abilities;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
    [Beebyte.Obfuscator.Skip, JsonObject(MemberSerialization.OptIn), RequireComponent(typeof(Damageable))]
    public class AutoTurret : BaseSpawnable
    {
        [JsonProperty]
        [Tooltip("Should we check for line of sight for targets"), SerializeField]
        private bool _checkLineOfSight = true;

        [Tooltip("Model to rotate (firing point should be on the model!)"), SerializeField]
        private Transform _model;

        [JsonProperty]
        [Tooltip("How much time should the turret check if the target monster exited the disntace or found new monster to attack"), SerializeField]
        private float _searchDelay = 0.1f;

        [JsonProperty]
        [Tooltip("How far away should the turret begin firing at monsters"), SerializeField]
        private float _detectionRadius;

        /// <summary>
        /// Fixed buffer for the non-allocating overlap query, so one search looks at no more than
        /// five colliders.
        /// </summary>
        private readonly Collider[] _foundMonsters = new Collider[5];

        [JsonProperty]
        [Tooltip("Visual only - the degrees per second to rotate the turret when it's idle"), SerializeField]
        private float _idleRotationSpeed = 30f;

        [SerializeField]
        private BaseAbility _equippedWeapon;

        [Tooltip("Visual only - rotater component to start when firing. Optional"), SerializeField]
        private Rotator _barrelFireRotator;
        private BaseUnit _currentTarget;

        private Coroutine _findLocalObjectCoroutine;

        private ArtilleryProjectileWeapon _artilleryProjectileWeapon;

        #region  Network Variables
        [SyncVar(hook = "OnTargettedMonsterNetIdSyncVarChanged")]
        private uint _targettedMonsterNetIdSyncVar;

        [SyncVar(hook = "OnOwningUnitNetIdSyncVarChanged")]
        private uint _owningUnitNetIdSyncVar;
        #endregion  Network Variables

        /// <summary>
        /// Initial-state deserialization writes both ids straight into the fields without running
        /// the hooks, so the hooks are called here to apply the starting target and owner on the
        /// client.
        /// </summary>
        public override void OnStartClient()
        {
            base.OnStartClient();

            OnTargettedMonsterNetIdSyncVarChanged(_targettedMonsterNetIdSyncVar);
            OnOwningUnitNetIdSyncVarChanged(_owningUnitNetIdSyncVar);
        }

        /// <summary>
        /// An id of 0 means no owner has been set yet, so no lookup is started.
        /// </summary>
        private void OnOwningUnitNetIdSyncVarChanged(uint newOwningUnitNetId)
        {
            _owningUnitNetIdSyncVar = newOwningUnitNetId;

            if(_owningUnitNetIdSyncVar == 0)
            {
                return;
            }

            // The returned coroutine is kept so that OnDestroy can stop a lookup that is still
            // pending.
            _findLocalObjectCoroutine = NetworkUtil.FindLocalClientObject(new NetworkInstanceId(newOwningUnitNetId), OwnerUnitFoundCallback, 3, 0.5f);
        }

        [Client]
        private void OwnerUnitFoundCallback(GameObject ownerGameobject)
        {
            _findLocalObjectCoroutine = null;

            // A null object means the lookup ended without finding the owner; the ability then
            // keeps its current owner.
            if(ownerGameobject == null)
            {
                Debug.LogWarningFormat("Got invalid owner {0} for auto turret!", _owningUnitNetIdSyncVar);
                return;
            }

            BaseUnit owner = ownerGameobject.GetComponent<BaseUnit>();

            _equippedWeapon.OverrideOwner(owner, true);
        }

        /// <summary>
        /// Runs on clients when the target id changes, and on a host through the property setter.
        /// An id of 0 clears the target. If no local object has that id, the error is logged and
        /// _currentTarget keeps its previous value.
        /// </summary>
        private void OnTargettedMonsterNetIdSyncVarChanged(uint newTargetMonsterNetId)
        {
            _targettedMonsterNetIdSyncVar = newTargetMonsterNetId;

            if (_targettedMonsterNetIdSyncVar == 0)
            {
                _currentTarget = null;
            }
            else
            {
                GameObject targetObject = ClientScene.FindLocalObject(new NetworkInstanceId(_targettedMonsterNetIdSyncVar));

                if(targetObject == null)
                {
                    Debug.LogErrorFormat("OnTargettedMonsterNetIdSyncVarChanged called, but no local object found, NetID: {0}", newTargetMonsterNetId);
                }
                else
                {
                    _currentTarget = targetObject.GetComponent<BaseUnit>();

                    if (_currentTarget == null)
                    {
                        Debug.LogErrorFormat("OnTargettedMonsterNetIdSyncVarChanged called, local object was found, but no BaseUnit component is attached, NetID: {0}", newTargetMonsterNetId);
                    }
                }
            }

            // The barrel spins only while a target is set, on both the 0 and non-0 paths.
            if(_barrelFireRotator)
            {
                _barrelFireRotator.enabled = _currentTarget != null;
            }
        }

        private void Start()
        {
            _artilleryProjectileWeapon = _equippedWeapon.GetComponent<ArtilleryProjectileWeapon>();
        }

        private void FixedUpdate()
        {
            // The ability is ticked every physics step, even while the turret has no target.
            _equippedWeapon.Tick(true);

            if (_currentTarget == null)
            {
                if (isClient)
                {
                    // Inside FixedUpdate, Time.deltaTime is the fixed step, so with a 0.02 s step
                    // 30 degrees per second turns the model 0.6 degrees per call.
                    _model.Rotate(0, _idleRotationSpeed * Time.deltaTime, 0);
                }

                return;
            }

            // The direction is measured from the turret root rather than the model, and it
            // includes any height difference, so the model can tilt.
            _model.forward = (_currentTarget.transform.position - transform.position).normalized;

            if (_artilleryProjectileWeapon != null)
            {
                // Artillery abilities aim at their crosshair, so it is moved onto the target every
                // step.
                _artilleryProjectileWeapon.ArtilleryCrosshair.transform.position = _currentTarget.transform.position;
            }

            _equippedWeapon.TryActivate(true, null);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if(_findLocalObjectCoroutine != null)
            {
                NetworkUtil.StopFindLocalClientObject(_findLocalObjectCoroutine);
                _findLocalObjectCoroutine = null;
            }
        }

        /// <summary>
        /// Gives the ability its owner on the server, then publishes the owner's id so clients can
        /// look the owner up and do the same.
        /// </summary>
        [Server]
        protected override void InternalInit(BaseUnit owner, BaseAbility ability)
        {
            _equippedWeapon.OverrideOwner(owner, true);

            Network_owningUnitNetIdSyncVar = owner.netId.Value;
        }

        public override void OnStartServer()
        {
            base.OnStartServer();

            // The turret dies through its own Damageable, which RequireComponent ensures exists.
            Damageable.Died += OnDiedOnServer;

            StartCoroutine(SearchForMonster());
        }

        [Server]
        private void OnDiedOnServer(Damageable damageable)
        {
            if (EffectManager.Instance != null)
            {
                EffectManager.Instance.PlayEffectOnClients(
                    EffectType.AutoTurretExplosion,
                    transform.position,
                    1.0f,
                    0,
                    Owner ? Owner.netId : new NetworkInstanceId());
            }

            NetworkServer.Destroy(gameObject);
        }

        /// <summary>
        /// Every _searchDelay seconds, keeps the current target while it is alive, within
        /// _detectionRadius and in line of sight. The current target is checked for line of sight
        /// even when _checkLineOfSight is off. Otherwise the target is cleared and a new one is
        /// searched for in the same pass.
        /// </summary>
        [Server]
        private IEnumerator SearchForMonster()
        {
            while (true) {
                yield return new WaitForSeconds(_searchDelay);

                if (_currentTarget != null)
                {
                    if (_currentTarget.Damageable.IsAlive)
                    {
                        float dist = Vector3.Distance(transform.position, _currentTarget.transform.position);

                        if (dist <= _detectionRadius && HasLineOfSight(_currentTarget.transform))
                        {
                            continue;
                        }
                    }

                    // We ended up here the target unit is dead or we don't have LOS to it anymore. Remove it as our target.
                    Network_targettedMonsterNetIdSyncVar = 0;
                    _currentTarget = null;
                }

                int numFound = Physics.OverlapSphereNonAlloc(transform.position, _detectionRadius, _foundMonsters, Masks.ArmyEnemies);
                if (numFound == 0)
                {
                    continue;
                }

                // The first collider that passes the sight check wins. The search does not look
                // for the nearest one, and the order is whatever the physics query returned.
                for (int i = 0; i < numFound; ++i)
                {
                    Collider col = _foundMonsters[i];
                    
                    if (_checkLineOfSight && !HasLineOfSight(col.transform))
                    {
                        continue;
                    }

                    _currentTarget = _foundMonsters[i].GetComponent<BaseUnit>();
                    Network_targettedMonsterNetIdSyncVar = _currentTarget.netId.Value;

                    break;
                }
            }
        }

        /// <summary>
        /// The ray aims one unit above the target's pivot. It succeeds only when the first
        /// BulletCollisions hit within _detectionRadius is the target's own transform, so a ray
        /// that hits nothing also counts as blocked.
        /// </summary>
        [Server]
        private bool HasLineOfSight(Transform target)
        {
            RaycastHit hit;
            return Physics.Raycast(transform.position, (target.position + Vector3.up - transform.position).normalized,
                       out hit, _detectionRadius, Masks.BulletCollisions) && hit.transform == target;
        }

        #region "UNET RAW"

        public uint Network_targettedMonsterNetIdSyncVar
        {
            get
            {
                return _targettedMonsterNetIdSyncVar;
            }
            // On a host, the hook runs locally before the value is stored, and syncVarHookGuard
            // stops it from re-entering through this setter. SetSyncVar then stores the value and
            // marks dirty bit 2.
            [param: System.Runtime.InteropServices.In] set
            {
                if (NetworkServer.localClientActive && !base.syncVarHookGuard)
                {
                    base.syncVarHookGuard = true;
                    OnTargettedMonsterNetIdSyncVarChanged(value);
                    base.syncVarHookGuard = false;
                }
                SetSyncVar(value, ref _targettedMonsterNetIdSyncVar, 2u);
            }
        }

        public uint Network_owningUnitNetIdSyncVar
        {
            get
            {
                return _owningUnitNetIdSyncVar;
            }
            // Same pattern as the target id, using dirty bit 4 for the owner id.
            [param: System.Runtime.InteropServices.In] set
            {
                if (NetworkServer.localClientActive && !base.syncVarHookGuard)
                {
                    base.syncVarHookGuard = true;
                    OnOwningUnitNetIdSyncVarChanged(value);
                    base.syncVarHookGuard = false;
                }
                SetSyncVar(value, ref _owningUnitNetIdSyncVar, 4u);
            }
        }

        /// <summary>
        /// A full snapshot writes both ids with no mask. A delta writes the dirty mask once,
        /// followed by each dirty id in bit order: 2 for the target, then 4 for the owner. The mask
        /// is still written when nothing is dirty, so the reader always has a mask to read.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool baseResult = base.OnSerialize(writer, forceAll);
            if (forceAll)
            {
                writer.WritePackedUInt32(_targettedMonsterNetIdSyncVar);
                writer.WritePackedUInt32(_owningUnitNetIdSyncVar);
                return true;
            }
            bool result = false;
            if ((base.syncVarDirtyBits & 2u) != 0)
            {
                if (!result)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    result = true;
                }
                writer.WritePackedUInt32(_targettedMonsterNetIdSyncVar);
            }
            if ((base.syncVarDirtyBits & 4u) != 0)
            {
                if (!result)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    result = true;
                }
                writer.WritePackedUInt32(_owningUnitNetIdSyncVar);
            }
            if (!result)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return result || baseResult;
        }

        /// <summary>
        /// Reads in the same order OnSerialize writes. Initial state assigns the fields directly,
        /// while deltas go through the hooks so the target and owner are resolved on arrival.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            if (initialState)
            {
                _targettedMonsterNetIdSyncVar = reader.ReadPackedUInt32();
                _owningUnitNetIdSyncVar = reader.ReadPackedUInt32();
                return;
            }
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 2) != 0)
            {
                OnTargettedMonsterNetIdSyncVarChanged(reader.ReadPackedUInt32());
            }
            if ((num & 4) != 0)
            {
                OnOwningUnitNetIdSyncVarChanged(reader.ReadPackedUInt32());
            }
        }

        #endregion
    }
}
