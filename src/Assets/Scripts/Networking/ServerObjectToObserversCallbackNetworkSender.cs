using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking
{
    /// <summary>
    /// Sends the written message of this object to all of its ready observers.
    /// </summary>
    public class ServerObjectToObserversCallbackNetworkSender : CallbackNetworkSender
    {
        private NetworkIdentity _networkIdentity;

        #region Public Methods

        /// <summary>
        /// Forcibly sends to the given connection.
        /// </summary>
        public void ForceSendToConnection(NetworkConnection toSendTo)
        {
            // Nothing is sent when the message writer reports no message, so the connection only
            // ever gets a complete message.
            if (!WriteMessage(NetworkWriter))
            {
                return;
            }

            // This skips the observer list and the ready check, so the caller decides whether the
            // connection can take data.
            toSendTo.SendWriter(NetworkWriter, Channel);
        }

        #endregion

        #region Protected Methods

        protected override void Start()
        {
            base.Start();
            // The identity is cached once, so the object must already carry a NetworkIdentity when
            // Start runs.
            _networkIdentity = GetComponent<NetworkIdentity>();
        }

        /// <summary>
        /// Must be called on the server
        /// </summary>
        protected override void SendData()
        {
            if (!WriteMessage(NetworkWriter))
            {
                return;
            }

            // The message is written once and the same writer is sent to every ready observer.
            foreach (var o in _networkIdentity.observers)
            {
                // Observers that are not ready yet are skipped for this send; they only get later
                // messages.
                if (!o.isReady)
                {
                    continue;
                }

                o.SendWriter(NetworkWriter, Channel);
            }
        }

        #endregion
    }
}
