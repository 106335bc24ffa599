using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Abilities;
using Assets.Scripts.Data;
#if UNITY_EDITOR_64 || UNITY_EDITOR
#endif
using Assets.Scripts.Utils;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Score;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

public class ScoreManager : NetworkBehaviour
{
    private List<PlayerControllerScoreData> _roundSummaryScores;

    public static ScoreManager Instance { get; private set; }

    public static float ArmyDamageScoreModifier { get; private set; }
    public static float ArmyAbsorbedDamageScoreModifier { get; private set; }
    public static float ArmyFreezeScoreModifier { get; private set; }
    public static float ArmyStunScoreModifier { get; private set; }
    public static float ArmyBoostScoreModifier { get; private set; }

    public static float MonsterBuildingsDestroyedScoreModifier { get; private set; }
    public static float MonsterUnitsDestroyedScoreModifier { get; private set; }
    public static float DistanceTravelledScoreModifier { get; private set; }


    private readonly Dictionary<PlayerControllerServer, float> _playerScores = new Dictionary<PlayerControllerServer, float>();
    private readonly Dictionary<PlayerControllerServer, Dictionary<UnitType, float>> _playerUnitPlayTimeLogs = new Dictionary<PlayerControllerServer, Dictionary<UnitType, float>>();
    private readonly Dictionary<PlayerControllerServer, float> _playerTotalDamage = new Dictionary<PlayerControllerServer, float>();
    private readonly Dictionary<PlayerControllerServer, float> _armyUnitScores = new Dictionary<PlayerControllerServer, float>();

    [Range(0.5f, 10.0f)]
    [SerializeField]
    [Tooltip("The time interval to send updates for every army unit on his in round rank")]
    private float _updateIngameScoresInterval = 2.5f;

    public static void UpdateScoreModifiers([CanBeNull] ServerParams parameters)
    {
        if (parameters == null)
        {
            parameters = ServerParams.Fallback;
        }
        else
        {
            if (parameters.ArmyScoreFormula == null)
            {
                parameters.ArmyScoreFormula = ServerParams.Fallback.ArmyScoreFormula;
            }

            if (parameters.MonsterScoreFormula == null)
            {
                parameters.MonsterScoreFormula = ServerParams.Fallback.MonsterScoreFormula;
            }
        }

        ArmyDamageScoreModifier = parameters.ArmyScoreFormula.DamageParam;
        ArmyAbsorbedDamageScoreModifier = parameters.ArmyScoreFormula.AbsorbedDamageParam;
        ArmyFreezeScoreModifier = parameters.ArmyScoreFormula.FreezeAmountParam;
        ArmyStunScoreModifier = parameters.ArmyScoreFormula.MonsterStunTimeParam;
        ArmyBoostScoreModifier = parameters.ArmyScoreFormula.SupportTimeParam;

        MonsterBuildingsDestroyedScoreModifier = parameters.MonsterScoreFormula.BuildingsDestroyedParam;
        MonsterUnitsDestroyedScoreModifier = parameters.MonsterScoreFormula.UnitsDestroyedParam;
        DistanceTravelledScoreModifier = parameters.MonsterScoreFormula.DistanceTraveledParam;
    }

    public delegate void ReceivedInGameScoreDelegate(byte[] relativeRank, byte totalPlayers);
    public event ReceivedInGameScoreDelegate ReceivedInGameScore;

    private void Awake()
    {
        Instance = this;
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        CobraStateMachine.GameStateChanged += GameFlowManagerOnGameStateChanged;
        PlayerControllerServer.PlayerLoggedIn += OnPlayerLoggedIn;
        PlayerControllerServer.PlayerReconnected += OnPlayerLoggedIn;

        WelrenexNetworkManager.Instance.EndPlayerDisconnection += OnEndPlayerControllerDisconnection;

        InvokeRepeating(nameof(SendInGameScores), _updateIngameScoresInterval, _updateIngameScoresInterval);
    }

    private void OnDestroy()
    {
        Instance = null;

        CobraStateMachine.GameStateChanged -= GameFlowManagerOnGameStateChanged;
        PlayerControllerServer.PlayerLoggedIn -= OnPlayerLoggedIn;
        PlayerControllerServer.PlayerReconnected -= OnPlayerLoggedIn;
    }

    private void OnEndPlayerControllerDisconnection(PlayerControllerServer playerControllerServer)
    {
        if (playerControllerServer == null)
            return;

        _playerScores.Remove(playerControllerServer);
        _playerUnitPlayTimeLogs.Remove(playerControllerServer);
        _playerTotalDamage.Remove(playerControllerServer);

        playerControllerServer.UnitSpawned -= PlayerControllerServerOnUnitSpawned;

        if (playerControllerServer.Unit && playerControllerServer.Unit.Damageable)
        {
            playerControllerServer.Unit.Damageable.Died -= OnUnitDied;
            playerControllerServer.Unit.DamageInflicted -= OnDamageInflicted;
        }
    }

    private void OnPlayerLoggedIn([NotNull] PlayerControllerServer playerControllerServer)
    {
        if (playerControllerServer == null || _playerScores.ContainsKey(playerControllerServer))
            return;

        _playerScores.Add(playerControllerServer, 0.0f);
        _playerUnitPlayTimeLogs.Add(playerControllerServer, new Dictionary<UnitType, float>());
        _playerTotalDamage.Add(playerControllerServer, 0.0f);

        playerControllerServer.UnitSpawned += PlayerControllerServerOnUnitSpawned;

        if (!playerControllerServer.IsBot)
            SendInGameScores();
    }

    private void GameFlowManagerOnGameStateChanged(GameStateType gameStateType)
    {
        switch (gameStateType)
        {
            case GameStateType.StartingGameServer:
            case GameStateType.RoundInitialization:
            case GameStateType.UnitSelection:
            case GameStateType.Intermission:
            case GameStateType.RestartRound:
                break;

            case GameStateType.Running:
                ResetScores();
                break;

            case GameStateType.RoundOver:
                DumpAllUnitScores();
                CalculateRoundScores();
                break;

            default:
                throw new ArgumentOutOfRangeException(nameof(gameStateType), gameStateType, null);
        }
    }

    private void CalculateRoundScores()
    {
        _roundSummaryScores = new List<PlayerControllerScoreData>();

        foreach (var controllerServer in _playerScores.Keys)
        {
            var score = _playerScores[controllerServer];

            if (!_playerUnitPlayTimeLogs.TryGetValue(controllerServer, out var playTimePerUnit))
            {
                Debug.LogError("CalculateRoundScores: score registered but time log is null for player " + controllerServer.PlayerName);
                playTimePerUnit = new Dictionary<UnitType, float>();
            }

            if (playTimePerUnit.Count == 0)
                continue;

            var unitPlayed = playTimePerUnit.OrderByDescending(pair => pair.Value).Select(pair => pair.Key).First();

            var roundSummaryScore = new PlayerControllerScoreData
            {
                PlayerControllerServer = controllerServer,
                PlayerScore = new PlayerScoreData(unitPlayed, (uint)score, controllerServer.PlayerName)
            };

            _roundSummaryScores.Add(roundSummaryScore);
        }

        _roundSummaryScores
            .Sort(delegate(PlayerControllerScoreData data, PlayerControllerScoreData scoreData)
            {
                return scoreData.PlayerScore.Score.CompareTo(data.PlayerScore.Score);
            });
    }

    public float GetPlayerTotalDamage([NotNull] PlayerControllerServer playerControllerServer)
    {
        return _playerTotalDamage.ContainsKey(playerControllerServer) ? _playerTotalDamage[playerControllerServer] : 0.0f;
    }

    public float GetPlayerRoundScore([NotNull] PlayerControllerServer playerControllerServer)
    {
        return _playerScores.ContainsKey(playerControllerServer) ? _playerScores[playerControllerServer] : 0.0f;
    }

    public float GetPlayerAccumelatedPlayTime([NotNull] PlayerControllerServer playerControllerServer)
    {
        return _playerUnitPlayTimeLogs.ContainsKey(playerControllerServer) ? _playerUnitPlayTimeLogs[playerControllerServer].Values.Sum() : 0.0f;
    }

    public PlayerControllerScoreData GetPlayerScoreData([NotNull] PlayerControllerServer playerControllerServer)
    {
        return _roundSummaryScores.FirstOrDefault(delegate (PlayerControllerScoreData data) { return data.PlayerControllerServer == playerControllerServer; });
    }

    public PlayerControllerScoreData GetTopMonsterScoreData()
    {
        return _roundSummaryScores.Where(data => data.PlayerScore.UnitType.IsUnitTypeMonster()).OrderByDescending(data => data.PlayerScore.Score).FirstOrDefault();
    }

    public PlayerControllerScoreData[] GetAllMonstersData()
    {
        var monsterScoreDatas = _roundSummaryScores.Where(data => data.PlayerScore.UnitType.IsUnitTypeMonster()).OrderByDescending(data => data.PlayerScore.Score).ToArray();
        return monsterScoreDatas;
    }

    public List<PlayerControllerScoreData> GetArmyScoreDatas()
    {
        return _roundSummaryScores.Where(data => data.PlayerScore.UnitType.IsArmyUnitType()).ToList();
    }

    private void ResetScores()
    {
        foreach (var player in _playerScores.Keys.ToList())
            _playerScores[player] = 0.0f;

        foreach (var player in _playerUnitPlayTimeLogs.Keys.ToList())
            _playerUnitPlayTimeLogs[player].Clear();

        foreach (var player in _playerTotalDamage.Keys.ToList())
            _playerTotalDamage[player] = 0.0f;

        _armyUnitScores.Clear();
    }

    public void ForceDumpUnitScore(BaseUnit baseUnit)
    {
        baseUnit.Damageable.Died -= OnUnitDied;
        DumpUnitData(baseUnit);
    }

    private void DumpAllUnitScores()
    {
        foreach (var baseUnit in UnitManager.AllUnits)
        {
            baseUnit.Damageable.Died -= OnUnitDied;
            DumpUnitData(baseUnit);
        }
    }

    private void PlayerControllerServerOnUnitSpawned(PlayerControllerServer player, BaseUnit baseUnit)
    {
        if (baseUnit.IsArmy)
        {
            if (!_armyUnitScores.ContainsKey(baseUnit.PlayerController.ServerController))
            {
                _armyUnitScores.Add(baseUnit.PlayerController.ServerController, 0.0f);
            }

            baseUnit.GetComponent<UnitScoreManager>().ScoreIncreased += OnArmyUnitScoreIncreased;
        }

        baseUnit.Damageable.Died += OnUnitDied;
        baseUnit.DamageInflicted += OnDamageInflicted;
    }

    private void OnArmyUnitScoreIncreased(PlayerControllerServer controllerServer, UnitScoreManager unitScoreManager, float scoreIncrease)
    {
        _armyUnitScores.TryGetValue(controllerServer, out var currentArmyScore);
        _armyUnitScores[controllerServer] = currentArmyScore + scoreIncrease;
    }

    private void OnDamageInflicted([NotNull] BaseAbility baseAbility, float damage, Damageable target)
    {
        if (baseAbility == null)
        {
            return;
        }

        var baseUnit = baseAbility.OwningBaseUnit;

        if (baseUnit == null)
        {
            return;
        }

        var playerController = baseUnit.PlayerController.ServerController;

        if (playerController == null)
        {
            return;
        }

        _playerTotalDamage[playerController] += damage;
    }

    private void OnUnitDied(Damageable damageable)
    {
        if (!CobraStateMachine.Instance.GameState.IsRunningState())
            return;

        DumpUnitData(damageable.BaseUnit);
    }

    private void DumpUnitData(BaseUnit baseUnit)
    {
        if (baseUnit == null || baseUnit.PlayerController == null || baseUnit.PlayerController.ServerController == null)
        {
            return;
        }

        var unitScoreManager = baseUnit.GetComponent<UnitScoreManager>();

        if (unitScoreManager == null)
        {
            Debug.LogWarningFormat("ScoreManager: Unit '{0}' summed without a UnitScoreManager.", baseUnit.Type);
            return;
        }

        // Always remember to log the time that the unit has been alive.
        LogTimePlayedWithUnit(baseUnit, baseUnit.TimeAlive);

        var playerController = baseUnit.PlayerController.ServerController;
        if (!_playerScores.TryGetValue(playerController, out var currentPlayerScore))
        {
            return;
        }

        currentPlayerScore += unitScoreManager.RoundScore;

        _playerScores[playerController] = currentPlayerScore;
    }

    private void LogTimePlayedWithUnit(BaseUnit baseUnit, float time)
    {
        if (!_playerUnitPlayTimeLogs.TryGetValue(baseUnit.PlayerController.ServerController, out var timedPerUnit))
        {
            Debug.LogWarning("LogTimePlayedWithUnit: No such player registered");
            return;
        }

        timedPerUnit.TryGetValue(baseUnit.Type, out var currentTimeSpent);
        currentTimeSpent += time;

        timedPerUnit[baseUnit.Type] = currentTimeSpent;
    }

    [Server]
    private void SendInGameScores()
    {
        if (CobraStateMachine.Instance == null || CobraStateMachine.Instance.GameState != GameStateType.Running)
            return;

        var scoreList = _armyUnitScores.OrderByDescending(pair => pair.Value).ToList();

        var playerScoreRanks = new Dictionary<PlayerControllerServer, byte>();
        byte order = 0;

        foreach (var pair in scoreList)
        {
            var player = pair.Key;

            order++;

            if (player.IsBot || player.connectionToClient == null || !player.connectionToClient.isReady)
                continue; // Warn: This will look weird if the order has a gap in it because we skip bots.

            playerScoreRanks.Add(player, order);
        }

        foreach (var playerOrder in playerScoreRanks)
        {
            var player = playerOrder.Key;

            var squad = SessionFriendsManager.Instance.GetSquadByTeamMemberId(player.PlayerId);
            byte[] ranks;

            if (squad != null)
            {
                ranks = new byte[squad.Members.Count];
                ranks[0] = playerOrder.Value;

                var index = 0;
                foreach (var squadMember in squad.Members.Where(squadMember => squadMember.PlayerId != player.PlayerId))
                {
                    if (playerScoreRanks.TryGetValue(squadMember, out var squadOrder))
                        ranks[1 + index] = squadOrder;

                    index++;
                }
            }
            else
            {
                ranks = new byte[1];
                ranks[0] = playerOrder.Value;
            }

            CallTargetReceiveInGameScore(player.connectionToClient, ranks, (byte)_armyUnitScores.Count);
        }
    }

    [TargetRpc(channel = 2)]
    private void TargetReceiveInGameScore(NetworkConnection connection, byte[] relativeRank, byte totalPlayers)
    {
        var handler = ReceivedInGameScore;
        if (handler == null)
        {
            return;
        }

        handler(relativeRank, totalPlayers);
    }

    #region Code Generation

    private static int kTargetRpcTargetReceiveInGameScore = 1513457139;

    static ScoreManager()
    {
        RegisterRpcDelegate(typeof(ScoreManager), kTargetRpcTargetReceiveInGameScore, InvokeRpcTargetReceiveInGameScore);
        NetworkCRC.RegisterBehaviour("ScoreManager", 0);
    }

    protected static void InvokeRpcTargetReceiveInGameScore(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("TargetRPC TargetReceiveInGameScore called on server.");
            return;
        }
        ((ScoreManager)obj).TargetReceiveInGameScore(ClientScene.readyConnection, Unity.GeneratedNetworkCode._ReadArrayByte_None(reader), (byte)reader.ReadPackedUInt32());
    }

    public void CallTargetReceiveInGameScore(NetworkConnection connection, byte[] relativeRank, byte totalPlayers)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("TargetRPC Function TargetReceiveInGameScore called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kTargetRpcTargetReceiveInGameScore);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        Unity.GeneratedNetworkCode._WriteArrayByte_None(networkWriter, relativeRank);
        networkWriter.WritePackedUInt32((uint)totalPlayers);
        SendTargetRPCInternal(connection, networkWriter, 2, "TargetReceiveInGameScore");
    }

    #endregion
}
