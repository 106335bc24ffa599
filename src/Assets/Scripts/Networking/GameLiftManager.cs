using System.Collections.Generic;
using Assets.Scripts.Managers;
using UnityEngine;

namespace Assets.Scripts.Networking
{
    /// <summary>
    /// The game server's side of the hosted session service: each player session that matchmaking
    /// handed out is accepted once, when its player logs in, and ended when the player leaves.
    /// Without the service (GameLiftEnabled off, dev and local servers) every login is accepted.
    /// </summary>
    public static class GameLiftManager
    {
        private static readonly HashSet<string> _activePlayerSessions = new HashSet<string>();

        /// <summary>
        /// False for an empty id or one already in use by a connected player.
        /// </summary>
        public static bool TryAcceptPlayerSession(string playerSessionId)
        {
            if (!StaticConfigurationManager.SharedConfiguration.GameLiftEnabled)
            {
                return true;
            }

            if (string.IsNullOrEmpty(playerSessionId) || !_activePlayerSessions.Add(playerSessionId))
            {
                Debug.LogWarningFormat("Player session {0} was not accepted", playerSessionId);
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when the session was active and is now ended.
        /// </summary>
        public static bool EndPlayerSession(string playerSessionId)
        {
            return playerSessionId != null && _activePlayerSessions.Remove(playerSessionId);
        }
    }
}
