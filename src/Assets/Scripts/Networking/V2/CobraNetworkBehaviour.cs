using Assets.Scripts.Player.Controller;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking.V2
{
    /// <summary>
    /// A network behaviour that is notified on the client once the local player controller is assigned
	/// </summary>
    public abstract class CobraNetworkBehaviour : NetworkBehaviour
    {
        protected abstract void OnInternalDestroy();

        public override void OnStartClient()
        {
            base.OnStartClient();

            // If the local controller already exists, the hook runs at once; otherwise it waits
            // for the event.
            if (PlayerControllerClient.Me != null)
            {
                OnStartClientWithLocalPlayerControllerAssigned();
            }
            else
            {
                PlayerControllerClient.LocalPlayerControllerAssigned += InternalLocalPlayerControllerAssignedHandler;
            }
        }

        private void InternalLocalPlayerControllerAssignedHandler()
        {
            // Unsubscribing first means the hook runs once per object, even if the event fires
            // again.
            PlayerControllerClient.LocalPlayerControllerAssigned -= InternalLocalPlayerControllerAssignedHandler;
            OnStartClientWithLocalPlayerControllerAssigned();
        }

        private void OnDestroy()
        {
            // Also unsubscribes here so a destroyed object is never called back from the static
            // event.
            PlayerControllerClient.LocalPlayerControllerAssigned -= InternalLocalPlayerControllerAssignedHandler;
            OnInternalDestroy();
        }

        /// <summary>
        /// Called on the client once the local player controller is assigned
        /// </summary>
        [Client]
        protected virtual void OnStartClientWithLocalPlayerControllerAssigned()
        {
        }
    }
}
