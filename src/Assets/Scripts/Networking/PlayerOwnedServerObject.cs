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
        /// Owner is only a server reference; clients get just the net id and resolve it themselves.
        /// </summary>
        [SyncVar]
        private NetworkInstanceId _ownerIdSyncVar;

        [Server]
        public virtual void Bind(BaseUnit owner)
        {
            Owner = owner;
            // Owner must already have a net id, so bind after it is spawned.
            _ownerIdSyncVar = owner.netId;
        }

        #endregion Server

        #region Client

        [Client]
        private void TryToAssignToClientUnit()
        {
            // Only the owning client resolves Owner; other clients keep it null.
            if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null || PlayerControllerClient.Me.Unit.netId != _ownerIdSyncVar)
            {
                return;
            }

            Owner = PlayerControllerClient.Me.Unit;

            // Called only on the owning client, after Owner is set.
            OnAssignedToLocalPlayer(Owner);
        }

        [Client]
        protected virtual void OnAssignedToLocalPlayer(BaseUnit owner)
        {
        }

        #endregion Client
    }
}
