/*
 * Keeps a mountable unit's free flag and its gunner's network id the same on server and clients,
 * and turns that id back into a local gunner component. The server changes both values through
 * SetIsFree and SetAttachedGunner. A client resolves each new id in OnAttachedGunnerNetIdChanged,
 * and also at spawn from OnStartClient. On both sides AttachGunner links the gunner and raises
 * AttachedGunnerUnit. OnSerialize and OnDeserialize carry the two values, with bit 1 for the flag
 * and bit 2 for the id.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Network
{
    /// <summary>
    /// What a vehicle or turret shares with the network: whether a player may mount it and which
    /// gunner unit sits in it. Each change of gunner is announced on the server and on clients.
    /// </summary>
    public class BaseNetworkedMountableUnit : NetworkBehaviour
    {
        [SerializeField]
        private MountableUnitType _type;

        [SerializeField, Tooltip("The unit a player becomes when mounting this")]
        private UnitType _gunnerUnitType;

        /// <summary>
        /// Starts true. It has no hook, so on a client a change is only stored and raises nothing.
        /// </summary>
        [SyncVar]
        private bool _isFree = true;

        /// <summary>
        /// The gunner by network id; default(NetworkInstanceId) stands for no gunner.
        /// </summary>
        [SyncVar(hook = "OnAttachedGunnerNetIdChanged")]
        private NetworkInstanceId _attachedGunnerNetId;

        private Damageable _damageable;

        /// <summary>
        /// Raised with the gunner that mounted, or null when the gunner left.
        /// </summary>
        public event Action<BaseGunnerUnit> AttachedGunnerUnit;

        public MountableUnitType Type
        {
            get { return _type; }
        }

        public UnitType GunnerUnitType
        {
            get { return _gunnerUnitType; }
        }

        public bool IsFree
        {
            get { return _isFree; }
        }

        public Damageable Damageable
        {
            get
            {
                // Only a found component is cached. While GetComponent gives null, every read
                // looks it up again.
                if (_damageable == null)
                {
                    _damageable = GetComponent<Damageable>();
                }
                return _damageable;
            }
        }

        [Server]
        public void SetIsFree(bool isFree)
        {
            Network_isFree = isFree;
        }

        [Server]
        public void SetAttachedGunner(BaseGunnerUnit gunner)
        {
            // The hook returns at once on a server, so the server attaches the gunner itself in
            // the next line. That gives one event per change there.
            Network_attachedGunnerNetId = gunner != null ? gunner.netId : default(NetworkInstanceId);
            AttachGunner(gunner);
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            // The spawn data does not run the hook, so a gunner already in place is attached here.
            if (!isServer)
            {
                OnAttachedGunnerNetIdChanged(_attachedGunnerNetId);
            }
        }

        private void OnAttachedGunnerNetIdChanged(NetworkInstanceId gunnerNetId)
        {
            // The hook replaces the plain assignment, so it must store the id itself;
            // OnDeserialize's delta branch passes the id here without storing it first.
            _attachedGunnerNetId = gunnerNetId;
            if (isServer)
            {
                return;
            }

            // The default id, or a gunner not yet spawned on this client, finds no object, and the
            // event is then raised with null.
            GameObject gunnerObject = ClientScene.FindLocalObject(gunnerNetId);
            AttachGunner(gunnerObject != null ? gunnerObject.GetComponent<BaseGunnerUnit>() : null);
        }

        private void AttachGunner(BaseGunnerUnit gunner)
        {
            if (gunner != null)
            {
                // A null gunner only raises the event; nothing is detached here.
                gunner.AttachToMountableUnit(this);
            }

            if (AttachedGunnerUnit != null)
            {
                AttachedGunnerUnit(gunner);
            }
        }

        #region "UNET RAW"

        public bool Network_isFree
        {
            get
            {
                return _isFree;
            }
            [param: System.Runtime.InteropServices.In] set
            {
                SetSyncVar(value, ref _isFree, 1u);
            }
        }

        public NetworkInstanceId Network_attachedGunnerNetId
        {
            get
            {
                return _attachedGunnerNetId;
            }
            [param: System.Runtime.InteropServices.In] set
            {
                // On a host, the hook is run by hand before the value is stored. The guard keeps
                // the hook from being entered again while it runs.
                if (NetworkServer.localClientActive && !base.syncVarHookGuard)
                {
                    base.syncVarHookGuard = true;
                    OnAttachedGunnerNetIdChanged(value);
                    base.syncVarHookGuard = false;
                }
                SetSyncVar(value, ref _attachedGunnerNetId, 2u);
            }
        }

        /// <summary>
        /// With forceAll, both fields are written with no mask, in the order OnDeserialize's
        /// initial branch reads them. Otherwise a mask goes first, written once, followed by only
        /// the dirty fields in bit order. For example, if only the gunner changed, the bits are 2:
        /// the mask 2 is written, then the id.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            if (forceAll)
            {
                writer.Write(_isFree);
                writer.Write(_attachedGunnerNetId);
                return true;
            }
            bool result = false;
            if ((base.syncVarDirtyBits & 1u) != 0)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                result = true;
                writer.Write(_isFree);
            }
            if ((base.syncVarDirtyBits & 2u) != 0)
            {
                if (!result)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    result = true;
                }
                writer.Write(_attachedGunnerNetId);
            }
            // With nothing dirty the mask, zero, is still written, and false reports no change.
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
                _isFree = reader.ReadBoolean();
                _attachedGunnerNetId = reader.ReadNetworkId();
                return;
            }
            // The values come in bit order, so the flag, when present, is read before the id.
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 1) != 0)
            {
                _isFree = reader.ReadBoolean();
            }
            if ((num & 2) != 0)
            {
                OnAttachedGunnerNetIdChanged(reader.ReadNetworkId());
            }
        }

        #endregion
    }
}
