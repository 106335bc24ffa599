/*
 * A server-spawned laser zone follows an artillery crosshair and deals area damage at a fixed
 * interval until its duration ends or its owner dies. Bind, called on the server, sets the target,
 * owner, initial synced position and follow speed, then schedules both the end and the repeating
 * damage. The server moves the object toward the crosshair each physics step and syncs the result.
 * Clients interpolate toward that synced position at the synced follow speed. The owning client
 * also registers the repeating Damage call once the instance is assigned to it. OnSerialize and
 * OnDeserialize exchange the two synced values using dirty bits 2 and 4.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Abilities
{
    [NetworkSettings(sendInterval = 0.05f, channel = 3)]
    public class OrbitalLaserInstance : PlayerOwnedServerObject
    {
        /// <summary>
        /// Only set on the server by Bind. FixedUpdate does nothing on the server until it is
        /// assigned.
        /// </summary>
        private Transform _target;
        private OrbitalLaserWeapon _orbitalLaserWeapon;

        [SyncVar]
        private Vector2 _positionVector2SyncVar;

        [SyncVar]
        private float _followSpeedSyncVar;

        public override void OnStartClient()
        {
            base.OnStartClient();
            // A host already has the correct position from Bind. Other clients snap to the synced
            // position so interpolation starts from it.
            if (isServer) return;
            transform.position = _positionVector2SyncVar.AsVector3();
        }

        protected override void OnAssignedToLocalPlayer(BaseUnit unit)
        {          
            base.OnAssignedToLocalPlayer(unit);
            // If the owning unit lacks the weapon, the method returns before
            // RegisterDamageInvocation, since Damage reads its settings from that weapon.
            _orbitalLaserWeapon = unit.GetAbility<OrbitalLaserWeapon>();
            if (_orbitalLaserWeapon == null)
            {
                Debug.LogWarningFormat("Orbital Laser says he is mine but I have no OrbitalLaserWeapon ability (Unit '{0}').", unit.Type);
                return;
            }
            RegisterDamageInvocation();
        }

        private void FixedUpdate()
        {
            if (isServer)
            {
                if (!_target) return;
                // Moves at most followSpeed × step time per physics step. Speed 2 with a 0.02 s
                // step advances up to 0.04 units toward the crosshair.
                transform.position = Vector3.MoveTowards(transform.position, _target.position, _followSpeedSyncVar * Time.deltaTime);
                // Assigning through the property marks dirty bit 2 so the new position is sent to
                // clients.
                Network_positionVector2SyncVar = transform.position.ToVector2();
            }
            else if (isClient)
            {
                // Each step closes a fraction speed × step time of the remaining gap. Speed 2 with
                // 0.02 s closes 4 % per step, so clients trail and smooth the server position.
                transform.position = Vector3.Lerp(transform.position, _positionVector2SyncVar.AsVector3(), _followSpeedSyncVar * Time.deltaTime);
            }
        }

        [Server]
        public void Bind(OrbitalLaserWeapon orbitalLaserWeapon)
        {
            _orbitalLaserWeapon = orbitalLaserWeapon;
            _target = orbitalLaserWeapon.ArtilleryCrosshair.transform;
            // Starts directly on the crosshair, before the synced values are set, so the first
            // synced position matches it.
            transform.position = _target.position;
            Bind(orbitalLaserWeapon.OwningBaseUnit);
            Network_positionVector2SyncVar = transform.position.ToVector2();
            Network_followSpeedSyncVar = _orbitalLaserWeapon.FollowSpeed;

            _orbitalLaserWeapon.OwningBaseUnit.Damageable.Died += OnOwnerDied;
            // The laser ends after LaserDuration seconds unless the owner dies first, in which
            // case OnOwnerDied ends it early.
            Invoke("LaserFinished", _orbitalLaserWeapon.LaserDuration);

            RegisterDamageInvocation();
        }

        [Server]
        private void OnOwnerDied(Damageable damageable)
        {
            LaserFinished();
        }

        private void RegisterDamageInvocation()
        {
            // The first hit lands one interval after registration, then one hit lands every
            // interval.
            InvokeRepeating("Damage", _orbitalLaserWeapon.DamageInterval, _orbitalLaserWeapon.DamageInterval);
        }

        private void Damage()
        {
            // The blast is centred on the laser's current position, uses the weapon's radius and
            // damage, and is attributed to the weapon and its owning unit.
            DamageManager.ApplyExplosiveDamage(_orbitalLaserWeapon, transform.position, 
                _orbitalLaserWeapon.LaserRadius, _orbitalLaserWeapon.Damage, 
                Masks.ArmyEnemies, _orbitalLaserWeapon.OwningBaseUnit);
        }

        [Server]
        private void LaserFinished()
        {
            // Unsubscribes before destroying so the owner's Died event no longer calls into a
            // destroyed instance.
            _orbitalLaserWeapon.OwningBaseUnit.Damageable.Died -= OnOwnerDied;
            Destroy(gameObject);
        }

        #region "UNET RAW"

        public Vector2 Network_positionVector2SyncVar
        {
            get
            {
                return _positionVector2SyncVar;
            }
            [param: System.Runtime.InteropServices.In] set
            {
                // Bit 2 marks the position as dirty. OnSerialize and OnDeserialize test this same
                // bit.
                SetSyncVar(value, ref _positionVector2SyncVar, 2u);
            }
        }

        public float Network_followSpeedSyncVar
        {
            get
            {
                return _followSpeedSyncVar;
            }
            [param: System.Runtime.InteropServices.In] set
            {
                SetSyncVar(value, ref _followSpeedSyncVar, 4u);
            }
        }

        /// <summary>
        /// On a full send, both values are written without a mask. Otherwise the dirty mask is
        /// written once, followed only by the dirty values in the fixed order position then speed.
        /// For example, mask 6 produces the mask, then the position, then the speed.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool baseResult = base.OnSerialize(writer, forceAll);
            if (forceAll)
            {
                writer.Write(_positionVector2SyncVar);
                writer.Write(_followSpeedSyncVar);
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
                writer.Write(_positionVector2SyncVar);
            }
            if ((base.syncVarDirtyBits & 4u) != 0)
            {
                if (!result)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    result = true;
                }
                writer.Write(_followSpeedSyncVar);
            }
            // The mask is still written when nothing is dirty, because OnDeserialize always reads
            // one before checking bits.
            if (!result)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return result || baseResult;
        }

        /// <summary>
        /// Reads back in exactly the order OnSerialize writes. Any change to one side must be
        /// mirrored on the other, or the stream desynchronizes.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            if (initialState)
            {
                _positionVector2SyncVar = reader.ReadVector2();
                _followSpeedSyncVar = reader.ReadSingle();
                return;
            }
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 2) != 0)
            {
                _positionVector2SyncVar = reader.ReadVector2();
            }
            if ((num & 4) != 0)
            {
                _followSpeedSyncVar = reader.ReadSingle();
            }
        }

        #endregion
    }
}
