/*
 * Implements a handshake that a client starts to leave for a squad. The client sends a start
 * message with status true. The server ends that player's GameLift session and replies with
 * whether it ended. The client then resolves or rejects its promise based on that status.
 */
using Assets.Scripts.Messages;
using Assets.Scripts.Player.Controller;
using UnityEngine;
using Assets.Scripts.Units.Network;

namespace Assets.Scripts.Networking
{
    public class JoinSquadHandshakeProcess : BaseNetworkedHandshake
    {
        protected override GameNetworkMessageType MessageType
        {
            get { return GameNetworkMessageType.LeaveForSquad; }
        }

        protected override HandshakeType Type
        {
            get { return HandshakeType.ClientToServer; }
        }

        protected override GenericHandshakeMessage WriteStartHandshakeMessage()
        {
            return new GenericHandshakeMessage(this, true);
        }

        protected override void ProcessHandshakeClient(PlayerProxy playerProxy, GenericHandshakeMessage message)
        {
            if (message == null)
            {
                // A missing message counts as failure, so the caller's promise is rejected rather
                // than left pending.
                FinalizeHandshake(false);
                return;
            }

            Debug.LogFormat("Join squad handshake complete, result: {0}", message.Status);

            FinalizeHandshake(message.Status);
        }

        protected override void ProcessHandshakeServer(PlayerProxy playerProxy, GenericHandshakeMessage message)
        {
            if (playerProxy == null)
            {
                Debug.LogError("Received null player proxy!");
                // Returning here sends no reply, so the client's promise stays pending.
                return;
            }

            Debug.LogFormat("Received request from player to leave for squad. Processing..");

            var endedSession = GameLiftManager.EndPlayerSession(playerProxy.ServerController.GameLiftPlayerSession);

            // The reply carries the session-ending result, which becomes the Status that
            // ProcessHandshakeClient finalizes with.
            SendMessage(new GenericHandshakeMessage(this, endedSession));
        }
    }
}
