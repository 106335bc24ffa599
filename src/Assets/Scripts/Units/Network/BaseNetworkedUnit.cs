using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Network
{
    /// <summary>
    /// A unit's networked handler: a separate object the server spawns under the unit, through
    /// which the unit's state reaches clients. Clients do not get the parenting, so they find
    /// their unit by its netId, once both have arrived.
    /// </summary>
    public abstract class BaseNetworkedUnit : NetworkBehaviour
    {
        [SyncVar]
        private NetworkInstanceId _baseUnitNetId;

        private NetworkConnection _playerConnection;
        private bool _isInitialized;

        public BaseUnit BaseUnit { get; private set; }

        /// <summary>
        /// The unit's player's connection always observes this handler; others observe it while
        /// they observe the unit. A reconnecting player's new connection replaces the old one
        /// (isReconnection true, the handler already spawned).
        /// </summary>
        public void BindToPlayerConnection(NetworkConnection connection, bool isReconnection = true)
        {
            _playerConnection = connection;
            if (isReconnection)
            {
                Debug.LogFormat("Networked unit {0} rebound to connection {1}", name, connection);
            }
        }

        public override bool OnCheckObserver(NetworkConnection connection)
        {
            if (connection == _playerConnection || BaseUnit == null)
            {
                return true;
            }

            return BaseUnit.GetComponent<NetworkIdentity>().observers.Contains(connection);
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            BaseUnit = GetComponentInParent<BaseUnit>();
            _baseUnitNetId = BaseUnit.netId;
            _isInitialized = Init();
        }

        /// <summary>
        /// The unit is spawned before its handler, so a client finds it here, before the handler's
        /// Rpcs and states arrive.
        /// </summary>
        public override void OnStartClient()
        {
            base.OnStartClient();
            TryInitialize();
        }

        private void FixedUpdate()
        {
            // A client's handler may arrive before its unit; it keeps looking until the unit is
            // there.
            if (!TryInitialize())
            {
                return;
            }

            // The handler's own simulation is a client's; the server runs the unit itself.
            if (NetworkClient.active)
            {
                InternalUpdate();
            }
        }

        private bool TryInitialize()
        {
            if (!_isInitialized && (_isInitialized = Init()))
            {
                InitSyncVars();
            }

            return _isInitialized;
        }

        /// <summary>
        /// Finds the unit; false while it is not there yet.
        /// </summary>
        protected virtual bool Init()
        {
            if (BaseUnit == null)
            {
                GameObject unitObject = NetworkServer.active ? NetworkServer.FindLocalObject(_baseUnitNetId) : ClientScene.FindLocalObject(_baseUnitNetId);
                BaseUnit = unitObject != null ? unitObject.GetComponent<BaseUnit>() : null;
            }

            return BaseUnit != null;
        }

        /// <summary>
        /// Runs on clients once the handler has found its unit, with the synced values in place.
        /// </summary>
        protected virtual void InitSyncVars()
        {
            transform.SetParent(BaseUnit.transform, false);
        }

        protected abstract void InternalUpdate();

        /// <summary>
        /// Drops the link to the unit, so callbacks that still arrive find no unit.
        /// </summary>
        protected virtual void OnDestroy()
        {
            _isInitialized = false;
            BaseUnit = null;
        }

        #region "UNET RAW"

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            if (forceAll)
            {
                writer.Write(_baseUnitNetId);
                return true;
            }
            bool result = false;
            if ((base.syncVarDirtyBits & 1u) != 0)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                writer.Write(_baseUnitNetId);
                result = true;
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
                _baseUnitNetId = reader.ReadNetworkId();
                return;
            }
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 1) != 0)
            {
                _baseUnitNetId = reader.ReadNetworkId();
            }
        }

        #endregion
    }
}
