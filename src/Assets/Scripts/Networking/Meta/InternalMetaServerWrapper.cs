/*
 * Reports the game server's lifecycle to the meta server: login, round start and end, server
 * start, a player leaving and session termination. Every request goes out through the one
 * communicator owned by MetaServerCommunicator, with an endpoint name and the caller's callback.
 * InternalLogin stores the game session id in a static field, and every later request copies it
 * in, so login has to come first. Before login, or after ResetGameSession, those requests carry a
 * null session id. Only GameSessionTerminated sends without a callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Requests;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;

namespace Assets.Scripts.Networking.Meta
{
    public static class InternalMetaServerWrapper
    {
        /// <summary>
        /// Shared by all static calls for the life of the process: InternalLogin sets it,
        /// ResetGameSession clears it, and the round, server and player requests read it.
        /// </summary>
        private static string _gameSessionId;
        private const float MIN_TIME_TO_CALCULATE_RELATIVE = 30f;

        public static void ResetGameSession()
        {
            _gameSessionId = null;
        }

        public static void InternalLogin(string sessionToken, string gameSessionId, string playerSessionId,
            Action<Response<InternalLoginResponse>> internalLoginCallback, bool existingSession = false)
        {
            // Stored before the request is sent, so calls made before the login response arrives
            // already carry this id.
            _gameSessionId = gameSessionId;
            MetaServerCommunicator.GameServerCommunicator.SendRequest<InternalLoginRequest, InternalLoginResponse>(
                "internal_login", new InternalLoginRequest
                {
                    token = sessionToken,
                    internalSessionId = gameSessionId,
                    externalSessionId = playerSessionId,
                    existingSession = existingSession
                },
                internalLoginCallback, null, new string[0]);
        }

        /// <summary>
        /// Both team lists are put into the request by reference, and the session id is whatever
        /// the last InternalLogin stored.
        /// </summary>
        public static void RoundStarted(List<string> monstersPlayerIds, List<string> armyPlayerIds,
            Action<Response<RoundStartedResponse>> callback)
        {
            MetaServerCommunicator.GameServerCommunicator.SendRequest<RoundStartedRequest, RoundStartedResponse>(
                "round_started", new RoundStartedRequest
                {
                    monstersPlayerIds = monstersPlayerIds,
                    armyPlayerIds = armyPlayerIds,
                    gameSessionId = _gameSessionId
                },
                callback, null, new string[0]);
        }

        public static void RoundOver(UnitMetaType winner, List<RoundEndPlayerData> playersData,
            Action<Response<RoundOverResponse>> callback)
        {
            MetaServerCommunicator.GameServerCommunicator.SendRequest<RoundOverRequest, RoundOverResponse>(
                "round_over", new RoundOverRequest
                {
                    winner = winner,
                    playersData = playersData,
                    gameSessionId = _gameSessionId
                },
                callback, null, new string[0]);
        }

        /// <summary>
        /// The spectator map is built at call time, so it reflects only the human players connected
        /// at that moment.
        /// </summary>
        public static void ServerStarted(Action<Response<ServerStartedResponse>> callback)
        {
            MetaServerCommunicator.GameServerCommunicator.SendRequest<ServerStartedRequest, ServerStartedResponse>(
                "server_started", new ServerStartedRequest
                {
                    internalSessionId = _gameSessionId,
                    spectatorsInformation = GetSpectatorsInfo()
                },
                callback, null, new string[0]);
        }

        /// <summary>
        /// A spectator is a human player with no Unit. The map is keyed by the player's GameLift
        /// session, and the value is true when SessionFriendsManager finds a squad for the player's
        /// id. For example, spectators A (in a squad) and B (not in one) give {A: true, B: false}.
        /// Assigning through the indexer means a repeated session key overwrites the earlier entry
        /// instead of throwing.
        /// </summary>
        private static Dictionary<string, bool> GetSpectatorsInfo()
        {
            List<PlayerControllerServer> spectators = ServerPlayerManager.AllHumanPlayers.Where(player => player.Unit == null).ToList();
         
            Dictionary<string, bool> spectatorsInfo = new Dictionary<string, bool>();
            foreach (PlayerControllerServer playerControllerServer in spectators)
            {
                spectatorsInfo[playerControllerServer.GameLiftPlayerSession] =
                    SessionFriendsManager.Instance.GetSquadByTeamMemberId(playerControllerServer.PlayerId) != null;
            }

            return spectatorsInfo;
        }

        public static void PlayerLeft(PlayerControllerServer playerController,
            Action<Response<PlayerLeftResponse>> callback)
        {
            MetaServerCommunicator.GameServerCommunicator.SendRequest<PlayerLeftRequest, PlayerLeftResponse>(
                "player_left",
                new PlayerLeftRequest
                {internalSessionId = _gameSessionId, externalSessionId = playerController.GameLiftPlayerSession}, callback,
                null, new string[0]);
        }

        /// <summary>
        /// Fire-and-forget: a null callback is passed and the response is typed only as
        /// BaseResponse, so the caller learns nothing about the result.
        /// </summary>
        public static void GameSessionTerminated()
        {
            MetaServerCommunicator.GameServerCommunicator.SendRequest<GameSessionTerminatedRequest, BaseResponse>(
                "game_session_terminated", new GameSessionTerminatedRequest
                {
                    internalSessionId = _gameSessionId
                },
                null, null, new string[0]);
        }
    }
}
