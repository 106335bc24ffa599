/*
 * Runs a one-round request and reply between client and server for one object, with a message type
 * chosen by each subclass, and reports the outcome to the starter as a promise. The side allowed
 * to start calls StartHandshake, which stores a pending promise and sends the subclass's start
 * message to the other side. Each side registers the shared static handler when it starts. The
 * handler finds the target object by id and its handshaker component by type, then calls the
 * client or server processing step. A subclass ends the exchange with FinalizeHandshake, which
 * resolves or rejects the pending promise and clears it.
 */
using Assets.Scripts.Messages;
using Assets.Scripts.Player.Controller;
using RSG;
using UnityEngine;
using UnityEngine.Networking;
using System;

namespace Assets.Scripts.Networking
{
    public abstract class BaseNetworkedHandshake : NetworkBehaviour
    {
        /// <summary>
        /// Sender of the request initiates the handshake
        /// </summary>
        public enum HandshakeType
        {
            ClientToServer,
            ServerToClient
        }

        protected abstract GameNetworkMessageType MessageType { get; }
        protected short MessageTypeAsShort
        {
            get { return (short)MessageType; }
        }

        protected abstract HandshakeType Type { get; }
        private Promise _handshakePromise;

        public override void OnStartServer()
        {
            base.OnStartServer();

            // On the server the handler is registered on this object's client connection, so
            // replies from that client reach HandshakeHandler.
            connectionToClient.RegisterHandler(MessageTypeAsShort, HandshakeHandler);
        }

        /// <summary>
        /// Static because it is registered per message type on a connection, not per instance; the
        /// message's Id and HandshakerType pick which component receives it.
        /// </summary>
        private static void HandshakeHandler(NetworkMessage netMsg)
        {
            var message = netMsg.ReadMessage<GenericHandshakeMessage>();

            GameObject localObject;

            // call HandleMessage on the target class
            if (NetworkServer.active)
            {
                localObject = NetworkServer.FindLocalObject(message.Id);
            }
            else
            {
                localObject = ClientScene.FindLocalObject(message.Id);
            }

            if (localObject == null)
            {
                Debug.LogErrorFormat("Failed to find local object for handshake, id: {0}", message.Id);
                return;
            }

            // GetComponent by the type carried in the message; the as cast gives null if that
            // component is not a BaseNetworkedHandshake, which is handled as not found.
            var handshaker = localObject.GetComponent(message.HandshakerType) as BaseNetworkedHandshake;
            if (handshaker == null)
            {
                Debug.LogErrorFormat("Failed to find handshaker on local object for handshake, id: {0}", message.Id);
                return;
            }

            handshaker.HandleMessage(message);
        }

        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();

            // On the client, registration happens only for the local player's object, on its
            // connection to the server.
            connectionToServer.RegisterHandler(MessageTypeAsShort, HandshakeHandler);
        }

        protected void FinalizeHandshake(bool didSucceed)
        {
            if (_handshakePromise == null)
            {
                Debug.LogWarningFormat("'{0}' ({1}) attempted to finalize handshake, but no handshake is in progress!", name, GetType());
                return;
            }

            if (didSucceed)
            {
                _handshakePromise.Resolve();
            }
            else
            {
                _handshakePromise.Reject(new Exception(string.Format("{0} handshake failed", name)));
            }
            // Clearing the promise lets a new StartHandshake begin; a second FinalizeHandshake
            // call only logs a warning.
            _handshakePromise = null;
        }

        public IPromise StartHandshake()
        {
            // Both refusals return null rather than a rejected promise, so callers must check the
            // result for null.
            if (!IsHandshakeInitiator)
            {
                Debug.LogError("Attempted to start handshake from non iniator!", gameObject);
                return null;
            }

            if (_handshakePromise != null)
            {
                Debug.LogWarningFormat("'{0}' attempted to start a new '{1}' handshake, but handshake already in progress!", name, GetType());
                return null;
            }

            Debug.LogFormat("{0} handshake started", GetType());
            // The promise is stored before sending so that a reply handled later finds it in
            // FinalizeHandshake.
            _handshakePromise = new Promise();

            // If the subclass returns null here, SendMessage sends nothing and the promise stays
            // pending until something finalizes it.
            SendMessage(WriteStartHandshakeMessage());

            return _handshakePromise;
        }

        protected void SendMessage(GenericHandshakeMessage message)
        {
            if (message == null)
            {
                return;
            }

            TargetNetworkConnection.SendByChannel(MessageTypeAsShort, message, 4);
        }

        private void HandleMessage(GenericHandshakeMessage message)
        {
            // sanity check
            if (isClient && isServer)
            {
                Debug.LogError("Handshakes do not support host mode!");
                return;
            }

            // With host mode excluded above, exactly one of these two branches runs.
            if (isClient)
            {
                ProcessHandshakeClient(GetPlayerProxy(), message);
            }

            if (isServer)
            {
                ProcessHandshakeServer(GetPlayerProxy(), message);
            }
        }

        private NetworkConnection TargetNetworkConnection
        {
            // A client always addresses the server and the server addresses this object's client,
            // so one send path serves both directions.
            get { return isClient ? connectionToServer : connectionToClient; }
        }

        private bool IsHandshakeInitiator
        {
            // For example, a ClientToServer handshake may be started only on a client, and a
            // ServerToClient handshake only on the server.
            get { return (Type == HandshakeType.ClientToServer && isClient) || (Type == HandshakeType.ServerToClient && isServer); }
        }

        protected abstract GenericHandshakeMessage WriteStartHandshakeMessage();
        protected abstract void ProcessHandshakeClient(PlayerProxy playerProxy, GenericHandshakeMessage message);
        protected abstract void ProcessHandshakeServer(PlayerProxy playerProxy, GenericHandshakeMessage message);

        /// <summary>
        /// The proxy is looked up on this same object and may be null; the server step in each
        /// subclass has to handle that.
        /// </summary>
        private PlayerProxy GetPlayerProxy()
        {
            return GetComponent<PlayerProxy>();
        }
    }
}
