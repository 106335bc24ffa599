using System;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Player.Controller
{
    /// <summary>
    /// What both sides of a player's controller object share: the server and client controller
    /// components of the object, the player's proxy, and the unit the player plays.
    /// </summary>
    public abstract class BasePlayerController : NetworkBehaviour
    {
        /// <summary>
        /// The netId of the proxy that owns this controller. Clients bind to that proxy when the
        /// value arrives, and again when a reconnection hands the controller to a new proxy.
        /// </summary>
        [SyncVar(hook = "OnOwningProxyNetIdChanged")]
        private NetworkInstanceId _owningProxyNetId;

        private BaseUnit _unit;

        /// <summary>
        /// Raised with the local player's unit each time one is associated.
        /// </summary>
        public static event Action<BaseUnit> UnitSet;

        public PlayerControllerServer ServerController { get; private set; }
        public PlayerControllerClient ClientController { get; private set; }
        public PlayerProxy OwningProxy { get; private set; }
        /// <summary>
        /// The unit every controller component of this object plays; dropping it (null) also
        /// tells the local player's listeners the unit is gone.
        /// </summary>
        public BaseUnit Unit
        {
            get
            {
                return _unit;
            }
            set
            {
                foreach (BasePlayerController controller in GetComponents<BasePlayerController>())
                {
                    controller._unit = value;
                }

                if (value == null && isLocalPlayer && UnitSet != null)
                {
                    UnitSet(null);
                }
            }
        }

        /// <summary>
        /// The netId of the player's unit, 0 while the player has none.
        /// </summary>
        public uint UnitNetId
        {
            get { return Unit != null ? Unit.netId.Value : 0; }
        }
        public UnitType LastUnitType { get; set; }

        protected virtual void Awake()
        {
            ServerController = GetComponent<PlayerControllerServer>();
            ClientController = GetComponent<PlayerControllerClient>();
        }

        public void BindToProxy(PlayerProxy proxy)
        {
            OwningProxy = proxy;
            if (NetworkServer.active)
            {
                Network_owningProxyNetId = proxy.netId;
            }
        }

        /// <summary>
        /// The unit becomes the unit of every controller component of this object, and is bound
        /// to this one.
        /// </summary>
        public void AssociateUnit(BaseUnit unit, bool shouldSendId)
        {
            Unit = unit;
            unit.BindToPlayerController(this);
            InternalUnitAssosicated(unit, shouldSendId);
        }

        protected virtual void InternalUnitAssosicated(BaseUnit unit, bool shouldSendId)
        {
            if (isLocalPlayer && UnitSet != null)
            {
                UnitSet(unit);
            }
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            // The initial value comes with the spawn data, where the hook does not run.
            OnOwningProxyNetIdChanged(_owningProxyNetId);
        }

        /// <summary>
        /// A host's controller was bound by the server already.
        /// </summary>
        private void OnOwningProxyNetIdChanged(NetworkInstanceId owningProxyNetId)
        {
            _owningProxyNetId = owningProxyNetId;
            if (NetworkServer.active)
            {
                return;
            }

            GameObject proxyObject = ClientScene.FindLocalObject(owningProxyNetId);
            if (proxyObject != null)
            {
                proxyObject.GetComponent<PlayerProxy>().BindControllers(ClientController, ServerController);
            }
        }

        #region "UNET RAW"

        public NetworkInstanceId Network_owningProxyNetId
        {
            get
            {
                return _owningProxyNetId;
            }
            [param: System.Runtime.InteropServices.In] set
            {
                if (NetworkServer.localClientActive && !base.syncVarHookGuard)
                {
                    base.syncVarHookGuard = true;
                    OnOwningProxyNetIdChanged(value);
                    base.syncVarHookGuard = false;
                }
                SetSyncVar(value, ref _owningProxyNetId, 1u);
            }
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            if (forceAll)
            {
                writer.Write(_owningProxyNetId);
                return true;
            }
            bool result = false;
            if ((base.syncVarDirtyBits & 1u) != 0)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                writer.Write(_owningProxyNetId);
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
                _owningProxyNetId = reader.ReadNetworkId();
                return;
            }
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 1) != 0)
            {
                OnOwningProxyNetIdChanged(reader.ReadNetworkId());
            }
        }

        #endregion
    }
}
