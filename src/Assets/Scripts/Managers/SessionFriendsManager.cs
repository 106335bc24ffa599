using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Messages;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// The local player's friends and squad mates in the current game session. On the client they
    /// arrive as FriendStatusChanged messages keyed by the friend's game server id; on the server the
    /// squads of the session group the connected player controllers.
    /// </summary>
    public class SessionFriendsManager : MonoBehaviour
    {
        /// <summary>
        /// Client: a friend joined or timed out (name, how it relates to the local player, status).
        /// </summary>
        public event Action<string, InSessionFriendType, InSessionFriendStatusType> FriendStatusChangedClient;

        public static SessionFriendsManager Instance { get; private set; }

        private readonly Dictionary<int, InSessionFriendType> _friendsByGameServerId = new Dictionary<int, InSessionFriendType>();
        private readonly List<Squad> _squads = new List<Squad>();

        /// <summary>
        /// The players of the session who came in together as one squad.
        /// </summary>
        public class Squad
        {
            public List<PlayerControllerServer> Members { get; } = new List<PlayerControllerServer>();
        }

        private void Awake()
        {
            Instance = this;
            PlayerControllerClient.LocalPlayerControllerAssigned += OnLocalPlayerControllerAssigned;
        }

        private void OnDestroy()
        {
            PlayerControllerClient.LocalPlayerControllerAssigned -= OnLocalPlayerControllerAssigned;
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void OnLocalPlayerControllerAssigned()
        {
            _friendsByGameServerId.Clear();
            PlayerControllerClient.Me.connectionToServer.RegisterHandler((short)GameNetworkMessageType.FriendStatusChanged, OnFriendStatusChangedMessage);
        }

        private void OnFriendStatusChangedMessage(NetworkMessage netMsg)
        {
            var message = netMsg.ReadMessage<FriendStatusChangedMessage>();

            // A timed-out friend no longer counts; its units lose their friend status.
            if (message.Status == InSessionFriendStatusType.Joined)
            {
                _friendsByGameServerId[message.FriendId] = message.Type;
            }
            else
            {
                _friendsByGameServerId.Remove(message.FriendId);
            }

            FriendStatusChangedClient.SafeInvoke(message.FriendName, message.Type, message.Status, true);
        }

        /// <summary>
        /// Client: how the player with this game server id relates to the local player; null when
        /// it is neither a friend nor a squad mate in this session.
        /// </summary>
        public InSessionFriendType? GetFriendStatusByGameServerId(int gameServerId)
        {
            InSessionFriendType friendType;
            return _friendsByGameServerId.TryGetValue(gameServerId, out friendType) ? friendType : (InSessionFriendType?)null;
        }

        /// <summary>
        /// Server: the squad this player belongs to, or null when it plays alone.
        /// </summary>
        public Squad GetSquadByTeamMemberId(string playerId)
        {
            return _squads.FirstOrDefault(squad => squad.Members.Any(member => member.PlayerId == playerId));
        }
    }
}
