/*
 * Sends the game server's internal calls to the meta server: login, server start, round start and
 * end, player departure and session termination. Every call first checks that it runs on the
 * server; on a client it only logs an error, and the callback is never invoked. In dev mode, the
 * server-start, round-start and round-over calls skip the network and answer at once with locally
 * built responses. The remaining calls always go over the network.
 */
using MideRel.ServerComms.GameServerComms;
using Assets.Scripts.Networking.Meta.Requests;
using Assets.Scripts.Networking.Meta.Responses;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using Assets.Scripts.Networking.Meta;
using System;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using UnityEngine;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Objects;

public static class InternalMetaServerCommunicator
{
    /// <summary>
    /// Created once by the static constructor and shared by every call.
    /// </summary>
    private static readonly GameServerCommunicator GameServerCommunicator;

    static InternalMetaServerCommunicator()
    {
        var configurationManager = new ConfigurationManager(ConfigurationSettings.Instance.Data);
        var gameServerConfiguration = configurationManager.GetConfiguration<GameServerConfiguration>();
        // The endpoint and version are joined with a "v" between them. An endpoint ending in "/"
        // with version 2 therefore gives a path ending in "/v2".
        var address = string.Format(
            "{0}v{1}",
            gameServerConfiguration.InternalMetaServerEndpoint,
            gameServerConfiguration.InternalEndpointVersion);
        GameServerCommunicator = new GameServerCommunicator(address);
    }

    public static void InternalLogin(
        InternalLoginRequest request,
        Action<Response<InternalLoginResponse>> callback)
    {
        // Returns without calling back, so callers waiting on the callback get no reply when this
        // runs on a client.
        if (!WelrenexNetworkManager.IsServer)
        {
            Debug.LogError("InternalLogin Expected to be called from server only!");
            return;
        }
        var path = "internal_login";
        GameServerCommunicator.SendRequest(path, request, callback);
    }

    public static void RoundOver(
        RoundOverRequest request,
        Action<Response<RoundOverResponse>> callback)
    {
        if (!WelrenexNetworkManager.IsServer)
        {
            Debug.LogError("RoundOver Expected to be called from server only!");
            return;
        }
        // In dev mode, no request reaches the meta server; the fake reply is delivered
        // synchronously inside this call.
        if(StaticConfigurationManager.GameServerConfiguration.DevMode)
        {
            FakeRoundOver(callback);
        }
        else
        {
            var path = "round_end";
            GameServerCommunicator.SendRequest(path, request, callback);
        }
    }

    public static void RoundStarted(
        RoundStartedRequest request,
        Action<Response<RoundStartedResponse>> callback)
    {
        if (!WelrenexNetworkManager.IsServer)
        {
            Debug.LogError("RoundStarted Expected to be called from server only!");
            return;
        }
        if(StaticConfigurationManager.GameServerConfiguration.DevMode)
        {
            FakeRoundStarted(callback);
        }
        else
        {
            var path = "round_start";
            GameServerCommunicator.SendRequest(path, request, callback);
        }
    }

    public static void ServerStarted(
        ServerStartedRequest request,
        Action<Response<ServerStartedResponse>> callback)
    {
        if (!WelrenexNetworkManager.IsServer)
        {
            Debug.LogError("ServerStarted Expected to be called from server only!");
            return;
        }
        if(StaticConfigurationManager.GameServerConfiguration.DevMode)
        {
            FakeServerStarted(callback);
        }
        else
        {
            var path = "server_start";
            GameServerCommunicator.SendRequest(path, request, callback);
        }
    }

    public static void PlayerLeft(
        PlayerLeftInternalRequest request,
        Action<Response<PlayerLeftResponse>> callback)
    {
        if (!WelrenexNetworkManager.IsServer)
        {
            Debug.LogError("PlayerLeft Expected to be called from server only!");
            return;
        }
        // Login, player-leave and termination have no dev-mode branch, so they always send a
        // request.
        var path = "player_leave";
        GameServerCommunicator.SendRequest(path, request, callback);
    }

    public static void GameSessionTerminated(
        ProcessTerminatedRequest request)
    {
        if (!WelrenexNetworkManager.IsServer)
        {
            Debug.LogError("GameSessionTerminated Expected to be called from server only!");
            return;
        }
        var path = "game_session_terminate";
        // A null callback means the response is not handed to any caller.
        GameServerCommunicator.SendRequest<ProcessTerminatedRequest, BaseResponse>(path, request, null);
    }

    /// <summary>
    /// Builds a fixed session limit of 12 players and 2 monsters, and takes the timing values from
    /// GlobalConfigManager. The timestamp is DateTime.Now.Second, only the seconds field of the
    /// local time (0 to 59).
    /// </summary>
    private static void FakeServerStarted(Action<Response<ServerStartedResponse>> callback)
    {
        var message = new ServerStartedResponse()
        {
            StatusCode = Assets.Scripts.Networking.Meta.Types.StatusCodeType.Ok,
            ServerParams = new ServerParams()
            {
                MaxPlayerSessionsPerGameSession = 12,
                MaxMonstersPerGameSession = 2,
                PlayerRespawnTime = MonoSingleton<GlobalConfigManager>.instance.PlayerRespawnTime,
                RoundOverTime = MonoSingleton<GlobalConfigManager>.instance.RoundOverTime,
                UnitSelectionTime = MonoSingleton<GlobalConfigManager>.instance.InitialUnitSelectionTime,
                RoundTime = MonoSingleton<GlobalConfigManager>.instance.RoundTime
            },
            Timestamp = DateTime.Now.Second,
        };
        // Wraps the message in the same envelope type that SendRequest delivers, so callbacks
        // handle fake and real replies alike.
        var serverResponse = new ServerResponse(
            1,
            ResponseStatusType.Ok,
            message.ToString(), string.Empty, 0);
        callback.SafeInvoke(new Response<ServerStartedResponse>(
            serverResponse, message));
    }

    /// <summary>
    /// Gives every connected player a random mutation point value from 0 to 99, since Unity's
    /// integer Random.Range excludes its upper bound.
    /// </summary>
    private static void FakeRoundStarted(Action<MideRel.ServerComms.GameServerComms.Response<RoundStartedResponse>> callback)
    {
        Dictionary<string, int> playerNewMutationPointState = new Dictionary<string, int>();
        foreach(var playerController in ServerPlayerManager.AllPlayers)
        {
            // Dictionary.Add throws if two players share a PlayerId.
            playerNewMutationPointState.Add(playerController.PlayerId, UnityEngine.Random.Range(0, 100));
        }
        var message = new RoundStartedResponse()
        {
            StatusCode = Assets.Scripts.Networking.Meta.Types.StatusCodeType.Ok,
            PlayersNewMutationPointState = playerNewMutationPointState
        };
        var serverResponse = new ServerResponse(
            1,
            ResponseStatusType.Ok,
            message.ToString(), string.Empty, 0);
        callback.SafeInvoke(new Response<RoundStartedResponse>(
            serverResponse, message));
    }

    /// <summary>
    /// Builds one result per connected player, with random mutation points from 0 to 99 and random
    /// rank points from 10 to 59.
    /// </summary>
    private static void FakeRoundOver(Action<MideRel.ServerComms.GameServerComms.Response<RoundOverResponse>> callback)
    {
        Dictionary<string, int> playerNewMutationPointState = new Dictionary<string, int>();
        List<RoundOverPlayerResult> playerResults = new List<RoundOverPlayerResult>();
        foreach(var playerController in ServerPlayerManager.AllPlayers)
        {
            playerNewMutationPointState.Add(playerController.PlayerId, UnityEngine.Random.Range(0, 100));
            // Crown points are fixed at 2 and no chests are awarded. TotalRankPoints copies the
            // player's current rank as it stands, without adding this round's RankPoints.
            RoundOverPlayerResult playerResult = new RoundOverPlayerResult()
            {
                ChestType = Assets.Scripts.Networking.Meta.Types.ChestType.None,
                CrownPoints = 2,
                Id = playerController.PlayerId,
                TotalRankPoints = playerController.PlayerRank,
                RankPoints = UnityEngine.Random.Range(10, 60),
                ReceivedCrownChest = false,
                ReceivedMonsterChest = false
            };
            playerResults.Add(playerResult);
        }
        var message = new RoundOverResponse()
        {
            StatusCode = Assets.Scripts.Networking.Meta.Types.StatusCodeType.Ok,
            PlayersNewMutationPointState = playerNewMutationPointState,
            PlayersData = playerResults.ToArray()
        };
        var serverResponse = new ServerResponse(
            1,
            ResponseStatusType.Ok,
            message.ToString(), string.Empty, 0);
        callback.SafeInvoke(new Response<RoundOverResponse>(
            serverResponse, message));
    }
}
