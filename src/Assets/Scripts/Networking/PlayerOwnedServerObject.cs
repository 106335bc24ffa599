/*
 * Links a networked object to the unit that owns it. On the server, Bind sets Owner and writes the
 * unit's network id into a synced field, which OnSerialize and OnDeserialize carry to clients.
 * When the object starts on a client, TryToAssignToClientUnit compares that id with the local
 * player's unit and, on a match, sets Owner and calls OnAssignedToLocalPlayer so subclasses can
 * react.
 */
using Assets.Scripts.Player.Controller;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking
{
    /// <summary>
    /// Remote bullets, guns, etc are server game objects which are created for a specific player which need to be checked for bounds and visibility.
    /// This controller gives a network identity a player unit owner reference and tells clients when to assign the unit reference to their client's player unit if needed.
    /// </summary>
    public class PlayerOwnedServerObject : NetworkBehaviour
    {
        public BaseUnit Owner { get; private set; }

        #region Start and Stop

        public override void OnStartClient()
        {
            base.OnStartClient();
            TryToAssignToClientUnit();
        }

        #endregion Start and Stop

        #region Server

        /// <summary>
        /// Synced under dirty bit 1; write it through Network_ownerIdSyncVar rather than directly,
        /// or the change is not marked for sending.
        /// </summary>
        [SyncVar]
        private NetworkInstanceId _ownerIdSyncVar;

        [Server]
        public virtual void Bind(BaseUnit owner)
        {
            Owner = owner;
            Network_ownerIdSyncVar = owner.netId;
        }

        #endregion Server

        #region Client

        [Client]
        private void TryToAssignToClientUnit()
        {
            // A missing local controller, a missing unit or an id mismatch leaves Owner unset here
            // and skips the callback.
            if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null || PlayerControllerClient.Me.Unit.netId != _ownerIdSyncVar)
            {
                return;
            }

            Owner = PlayerControllerClient.Me.Unit;

            OnAssignedToLocalPlayer(Owner);
        }

        [Client]
        protected virtual void OnAssignedToLocalPlayer(BaseUnit owner)
        {
        }

        #endregion Client

        #region "UNET RAW"

        public NetworkInstanceId Network_ownerIdSyncVar
        {
            get
            {
                return _ownerIdSyncVar;
            }
            [param: System.Runtime.InteropServices.In] set
            {
                // SetSyncVar stores the value and sets dirty bit 1, so the next delta from
                // OnSerialize includes it.
                SetSyncVar(value, ref _ownerIdSyncVar, 1u);
            }
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            if (forceAll)
            {
                writer.Write(_ownerIdSyncVar);
                return true;
            }
            bool result = false;
            // In a delta, the dirty mask is written once, ahead of the value; if bit 1 is clear
            // only the mask goes out and false is returned.
            if ((base.syncVarDirtyBits & 1u) != 0)
            {
                if (!result)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    result = true;
                }
                writer.Write(_ownerIdSyncVar);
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
                _ownerIdSyncVar = reader.ReadNetworkId();
                return;
            }
            // The mask read here is the one OnSerialize writes first, and the id follows only when
            // bit 1 is set; the initial state carries the id alone with no mask.
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 1) != 0)
            {
                _ownerIdSyncVar = reader.ReadNetworkId();
            }
        }

        #endregion
    }
}
