/*
 * Manages bots for a networked match on the server. It fills empty slots with bots, hands
 * disconnected human monster players to a bot and trims bots at round end. It also rescans
 * influence maps on a fixed interval and updates pathfinding graphs where buildings fell. Pure
 * clients remove the component in OnStartClient, and server event handlers are hooked in
 * OnStartServer and unhooked in OnDestroy. Bots come from SpawnBot or TakeoverHumanPlayer through
 * StartBot, which logs them in, sets their AI by arena and tracks them; RemoveBot untracks and
 * destroys them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AI.Influence_Maps;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using UnityEngine;
using UnityEngine.Networking;

public class GameDirector : NetworkBehaviour
{
    /// <summary>
    /// Sentinel telling BotAmount to fall back to the serialized _botAmount.
    /// </summary>
    private const int DontOverrideBotAmount = -1;

    public static GameDirector Instance { get; private set; }

    public BotAIType DefaultBotAIType
    {
        get { return _defaultBotAIType; }
    }

    /// <summary>
    /// Static, so it is shared by all instances. Any value other than the sentinel replaces the
    /// Inspector value.
    /// </summary>
    private static int _botAmountOverride = DontOverrideBotAmount;

    public int BotAmount
    {
        get
        {
            if (_botAmountOverride != DontOverrideBotAmount)
            {

                return _botAmountOverride;
            }

            return _botAmount;
        }
    }

    [Range(0f, 100f)]
    [SerializeField]
    private int _botAmount;

    [SerializeField]
    private SupportedBotType _botType;

    [SerializeField]
    private bool _randomizeBots;

    [SerializeField]
    private PlayerProxy _botPlayerPrefab;

    [SerializeField]
    private BotAIType _defaultBotAIType;

    [SerializeField]
    private BotAIType[] _rankedBotTypes;

    [Range(0.01f, 1f)]
    [SerializeField]
    private float _influenceMapRescanTime = 0.1f;
    private float _nextScanTime;

    /// <summary>
    /// Takeover bots and every bot started through StartBot, used when trimming bots at round end.
    /// </summary>
    private readonly List<BotController> _humanTakeovers = new List<BotController>();
    private readonly List<BotController> _spawnedBots = new List<BotController>();

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Server-only subscriptions, removed again in OnDestroy.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();

        WelrenexNetworkManager.Instance.StartPlayerDisconnection += OnStartPlayerDisconnection;
        WelrenexNetworkManager.Instance.EndPlayerDisconnection += OnEndPlayerControllerDisconnection;
        StateMachine.Base.BaseRoundOverState.RoundOverServer += OnRoundOverServer;
        Building.BuildingDestroyedOnServerGlobally += OnBuildingDestroyedOnServerGlobally;
        NetworkedSegmentManager.PostSegmentSpawnServer += GameFlowManagerOnPostSegmentSpawnServer;
    }

    private void OnDestroy()
    {
        if (WelrenexNetworkManager.Instance != null)
        {
            WelrenexNetworkManager.Instance.StartPlayerDisconnection -= OnStartPlayerDisconnection;
            WelrenexNetworkManager.Instance.EndPlayerDisconnection -= OnEndPlayerControllerDisconnection;
        }
        StateMachine.Base.BaseRoundOverState.RoundOverServer -= OnRoundOverServer;
        Building.BuildingDestroyedOnServerGlobally -= OnBuildingDestroyedOnServerGlobally;
        NetworkedSegmentManager.PostSegmentSpawnServer -= GameFlowManagerOnPostSegmentSpawnServer;
    }

    /// <summary>
    /// Bots and null controllers are ignored. A human is taken over only while choosing a monster
    /// during UnitSelection, or while controlling a living monster unit during Running.
    /// </summary>
    private void OnStartPlayerDisconnection(PlayerControllerServer playerControllerServer)
    {
        if (playerControllerServer == null)
        {
            return;
        }

        if (playerControllerServer.IsBot)
        {
            return;
        }

        bool isSelectingUnits = CobraStateMachine.Instance.GameState == GameStateType.UnitSelection &&
                                playerControllerServer.UnitSelectionControllerServer != null &&
                                playerControllerServer.UnitSelectionControllerServer.IsSelectingMonster;
        bool playingUnits = playerControllerServer.Unit != null &&
                            playerControllerServer.Unit.IsMonster &&
                            playerControllerServer.Unit.Damageable.IsAlive &&
                            CobraStateMachine.Instance.GameState == GameStateType.Running;

        if (isSelectingUnits || playingUnits)
        {
            TakeoverHumanPlayer(playerControllerServer);
        }
    }

    /// <summary>
    /// Clients disable the component on their first fixed step. Scans are spaced in fixed time: at
    /// 0.1, a scan at 5.0 schedules the next one for 5.1 or later.
    /// </summary>
    private void FixedUpdate()
    {
        if (!WelrenexNetworkManager.IsServer)
        {
            enabled = false;
            return;
        }

        if (Time.fixedTime < _nextScanTime)
        {
            return;
        }

        ScanInfluenceMap();

        _nextScanTime = Time.fixedTime + _influenceMapRescanTime;
    }

    /// <summary>
    /// All takeover bots go first. Then spawned bots are removed oldest first while more players
    /// are connected than BotAmount. Both loops end because RemoveBot takes the bot out of both
    /// lists, and the second loop also stops once no spawned bots remain.
    /// </summary>
    private void OnRoundOverServer(int portalsLeft, bool didMonstersWin, List<RoundEndPlayerData> roundEndPlayerDatas)
    {
        while (_humanTakeovers.Count > 0)
        {
            BotController humanTakeover = _humanTakeovers[0];
            RemoveBot(humanTakeover);
        }

        while (WelrenexNetworkManager.Instance.ConnectedPlayerAmount > BotAmount && _spawnedBots.Count > 0)
        {
            BotController toRemove = _spawnedBots[0];
            RemoveBot(toRemove);
        }
    }

    public void RemoveBot(BotController botController)
    {
        _humanTakeovers.Remove(botController);
        _spawnedBots.Remove(botController);
        DestroyBot(botController);
    }

    #region GraphBuilding
    private readonly List<Bounds> _boundsToUpdateList = new List<Bounds>();

    /// <summary>
    /// Queues a box six times the collider's size around its centre for the next Update; a 2 x 3 x
    /// 2 collider gives 12 x 18 x 12.
    /// </summary>
    private void OnBuildingDestroyedOnServerGlobally(Building building)
    {
        BoxCollider bc = building.GetComponent<BoxCollider>();

        // bound based on building collider
        Bounds newBound = new Bounds(building.transform.position + bc.center, bc.size * 6f);
        _boundsToUpdateList.Add(newBound);
    }

    private void Update()
    {
        if (!isServer)
        {
            return;
        }

        if (_boundsToUpdateList.Count == 0)
        {
            return;
        }
        UpdateGraphs();
    }

    /// <summary>
    /// Boxes queued since the last run are merged into one, so the graphs and influence maps update
    /// once. FlushWorkItems runs the update before the maps refresh over the same box, and the list
    /// is cleared last.
    /// </summary>
    private void UpdateGraphs()
    {
        if (_boundsToUpdateList.Count == 0)
        {
            return;
        }

        //merge damaged bounds into one combined bound
        Bounds boundsCombined = _boundsToUpdateList[0];

        if (_boundsToUpdateList.Count > 1)
        {
            for (int i = 1; i < _boundsToUpdateList.Count; i++)
            {
                boundsCombined = BoundsExtensions.CombineBounds(boundsCombined, _boundsToUpdateList[i]);
            }
        }

        AstarPath.active.UpdateGraphs(boundsCombined);

        //if we don't check for this we could end crash astar.
        if (AstarPath.active.IsAnyGraphUpdateQueued)
        {
            AstarPath.active.QueueGraphUpdates();
        }
        AstarPath.active.FlushWorkItems();

        MonoSingleton<InfluenceMapManager>.instance.Refresh(boundsCombined);

        _boundsToUpdateList.Clear();
    }
    #endregion

    /// <summary>
    /// Influence maps are scanned only while the game state is Running.
    /// </summary>
    private void ScanInfluenceMap()
    {
        if (CobraStateMachine.Instance == null || CobraStateMachine.Instance.GameState != GameStateType.Running)
        {
            return;
        }

        MonoSingleton<InfluenceMapManager>.instance.Scan();
    }

    /// <summary>
    /// Rebuilds every influence map graph to the new active game bounds after a segment spawns on
    /// the server.
    /// </summary>
    private void GameFlowManagerOnPostSegmentSpawnServer()
    {
        MonoSingleton<InfluenceMapManager>.instance.RebuildAllGraphs(NetworkedSegmentManager.Instance.ActiveGameBounds);
    }

    /// <summary>
    /// When a human leaves and fewer players are connected than BotAmount, one bot fills the slot.
    /// </summary>
    private void OnEndPlayerControllerDisconnection(PlayerControllerServer playerController)
    {
        if (playerController.IsBot || WelrenexNetworkManager.Instance.ConnectedPlayerAmount >= BotAmount)
        {
            return;
        }

        SpawnBot(_randomizeBots, _botType);
    }

    /// <summary>
    /// Steers the bots' average arena toward the humans' average; with no humans it returns 2. Bots
    /// within 0.5 of the human average get their own average rounded down. If bots are above it,
    /// the pick runs from the lowest human arena up to, but excluding, the floored average (at
    /// least 1). If bots are below it, the pick runs from the ceiled average (capped at 10) up to
    /// the highest human arena. Humans at 3 and 5 with no bots give Random.Range(4, 6), so 4 or 5;
    /// with a bot average of 6 they give Random.Range(3, 4), so 3.
    /// </summary>
    private int GetBotArena()
    {
        if (ServerPlayerManager.HumanPlayersCount == 0)
        {
            return 2;
        }

        int minPlayerArena = int.MaxValue;
        int maxPlayerArena = 0;
        float averagePlayerArena = 0f;
        foreach (PlayerControllerServer player in ServerPlayerManager.AllHumanPlayers)
        {
            int playerArena = player.PlayerArena;
            if (minPlayerArena > playerArena)
            {
                minPlayerArena = playerArena;
            }

            if (maxPlayerArena < playerArena)
            {
                maxPlayerArena = playerArena;
            }

            averagePlayerArena += playerArena;
        }

        averagePlayerArena /= ServerPlayerManager.HumanPlayersCount;

        float averageBotArena = GetAverageBotArena();

        if (averageBotArena < averagePlayerArena + 0.5f && averageBotArena > averagePlayerArena - 0.5f)
        {
            return Mathf.FloorToInt(averageBotArena);
        }

        if (averageBotArena > averagePlayerArena)
        {
            return UnityEngine.Random.Range(minPlayerArena, Mathf.Max(1, Mathf.FloorToInt(averagePlayerArena)));
        }

        if (averageBotArena < averagePlayerArena)
        {
            return UnityEngine.Random.Range(Mathf.Min(10, Mathf.CeilToInt(averagePlayerArena)), maxPlayerArena + 1);
        }

        return 2;
    }

    public float GetAveragePlayerArena()
    {
        if (ServerPlayerManager.HumanPlayersCount == 0)
        {
            return 0;
        }

        double average = ServerPlayerManager.AllHumanPlayers.Average(player => player.PlayerArena);
        return Convert.ToSingle(average);
    }

    /// <summary>
    /// Returns 0 when there are no humans or none of them is selecting a monster.
    /// </summary>
    public float GetAverageMonsterPlayersRank()
    {
        if (ServerPlayerManager.HumanPlayersCount == 0)
        {
            return 0;
        }

        List<PlayerControllerServer> monsterPlayers = ServerPlayerManager.AllHumanPlayers
            .Where(x => x.UnitSelectionControllerServer.IsSelectingMonster)
            .ToList();

        if (monsterPlayers.IsNullOrEmpty())
        {
            return 0;
        }

        double average = monsterPlayers.Average(player => player.PlayerRank);
        return Convert.ToSingle(average);
    }

    /// <summary>
    /// Averages over humans not selecting a monster, and returns 0 when there are none.
    /// </summary>
    public float GetAverageArmyPlayersRank()
    {
        if (ServerPlayerManager.HumanPlayersCount == 0)
        {
            return 0;
        }

        List<PlayerControllerServer> monsterPlayers = ServerPlayerManager.AllHumanPlayers
            .Where(x => !x.UnitSelectionControllerServer.IsSelectingMonster)
            .ToList();

        if (monsterPlayers.IsNullOrEmpty())
        {
            return 0;
        }

        double average = monsterPlayers.Average(player => player.PlayerRank);
        return Convert.ToSingle(average);
    }

    /// <summary>
    /// Returns 0 when there are no bots, which GetBotArena then treats as below any positive human
    /// average.
    /// </summary>
    public float GetAverageBotArena()
    {
        if (!ServerPlayerManager.AllBotPlayers.Any())
        {
            return 0;
        }

        return Convert.ToSingle(ServerPlayerManager.AllBotPlayers.Average(player => player.PlayerArena));
    }

    /// <summary>
    /// Arena 1 or below maps to the first entry; arena n maps to entry n - 1.
    /// </summary>
    private BotAIType GetBotForArena(int arena)
    {
        return _rankedBotTypes[Mathf.Max(0, arena - 1)];
    }

    /// <summary>
    /// A host is both server and client and keeps the component.
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();
        if (!isServer)
        {
            Destroy(this);
            return;
        }
    }

    public void SpawnBots(bool delay = true)
    {
        // Delayed to the end of the frame: enough players start the round at once, which must not happen
        // inside the state entry that asks for the bots (its client side would run after it has been left).
        if (delay)
        {
            PromiseUtils.WaitForEndOfFrame().Done(() => SpawnBots(false));
            return;
        }

        // A negative difference spawns nothing; BotAmount 8 with 3 players spawns 5.
        int botsToSpawn = BotAmount - ServerPlayerManager.PlayerCount;

        Debug.LogFormat("Spawning {0} bots", botsToSpawn);
        for (int i = 0; i < botsToSpawn; i++)
        {
            SpawnBot(_randomizeBots, _botType);
        }
    }

    /// <summary>
    /// The disconnected player's object gets a BotController and a fresh network proxy. The
    /// controller gets a new id and is started with selectUnit false, so no new unit is chosen.
    /// </summary>
    private void TakeoverHumanPlayer(PlayerControllerServer humanController)
    {
        if (_botPlayerPrefab == null)
        {
            Debug.LogWarning("No Bot Player Prefab set. Can't spawn bots.");
            return;
        }

        Debug.LogFormat("Human monster '{0}' disconnected, bot taking over.", humanController.PlayerName);

        BotController botController = humanController.gameObject.AddComponent<BotController>();
        _humanTakeovers.Add(botController);

        PlayerProxy proxyInstance = Instantiate(_botPlayerPrefab);
        NetworkServer.Spawn(proxyInstance.gameObject);

        humanController.OverrideForBot(Guid.NewGuid().ToString());
        StartBot(false, _botType, proxyInstance, false, humanController);

        // unit may not be spawned yet at the time the override happens
        if (humanController.Unit != null)
        {
            humanController.Unit.GetComponent<InfluenceMapDirectives>().Init();
            botController.OnUnitSpawned(humanController, humanController.Unit);
        }
    }

    /// <summary>
    /// Pool of first names for bot ids; a name listed twice is drawn twice as often.
    /// </summary>
    private string[] realNames = { "Hannah", "Maya", "Julie", "Marie", "Emily", "Sharon", "Amanda", "Lina", "Ella", "Suzanna", "Grace", "Karen", "Eva", "June", "Hannah", "Zoe", "Nala", "Chloe", "Lilly", "Carla", "Mila", "David", "Ben", "John", "Frank", "Hans", "Lucas", "Alex", "Dima", "Thomas", "Ethan", "Ali", "Samir", "Noah", "Martin", "Harris", "Filip", "Hugo", "Luka", "Andrea", "Marc", "Jonas", "Emil", "Stefan" };

    private void SpawnBot(bool randomizeBot, SupportedBotType botType = SupportedBotType.Soldier)
    {
        if (_botPlayerPrefab == null)
        {
            Debug.LogWarning("No Bot Player Prefab set. Can't spawn bots.");
            return;
        }

        PlayerProxy proxyInstance = Instantiate(_botPlayerPrefab);
        NetworkServer.Spawn(proxyInstance.gameObject);
        StartBot(randomizeBot, botType, proxyInstance);
    }

    /// <summary>
    /// Builds the id from a random listed name, with a one-in-four chance of a 1 to 999 suffix, and
    /// logs in with a new GUID plus the takeover controller (null for new bots). The proxy needs a
    /// BotController in its children and, for unit selection, a BotSelectionController beside it;
    /// if either is missing, the proxy is destroyed. The AI is set from GetBotArena and the bot is
    /// tracked before the unit is picked.
    /// </summary>
    private void StartBot(bool randomizeBot, SupportedBotType botType, PlayerProxy botPrefabInstance, bool selectUnit = true, PlayerControllerServer takeoverControllerServer = null)
    {
        LoginController loginController = botPrefabInstance.GetComponent<LoginController>();

        string humanName = realNames[UnityEngine.Random.Range(0, realNames.Length)];
        string digits = "";
        if (UnityEngine.Random.Range(0, 4) == 0)
        {
            int randInt = UnityEngine.Random.Range(1, 1000);
            digits = randInt.ToString();
        }

        string botId = humanName + digits;
        Guid botGuid = Guid.NewGuid();

        loginController.BotLogin(botId, botGuid.ToString(), takeoverControllerServer);

        BotController botController = botPrefabInstance.GetComponentInChildren<BotController>();
        if (botController == null)
        {
            Debug.LogWarning("Bot Player Prefab must contain a BotController component");
            Destroy(botPrefabInstance.gameObject);
            return;
        }

        botController.SetAi(GetBotArena());
        _spawnedBots.Add(botController);

        if (!selectUnit)
        {
            return;
        }

        BotSelectionController botSelectionController = botController.GetComponent<BotSelectionController>();
        if (botSelectionController == null)
        {
            Debug.LogWarning("Bot Player Prefab must contain a BotSelectionController component");
            Destroy(botPrefabInstance.gameObject);
            return;
        }

        botSelectionController.SetBotUnit(randomizeBot, botType);
        botSelectionController.TryShowUnitSelectionToClient();
    }

    /// <summary>
    /// Cleans up the player controller before its owning proxy is destroyed across the network.
    /// </summary>
    private void DestroyBot(BotController botToDestroy)
    {
        if (botToDestroy == null)
        {
            Debug.LogError("DestroyBot received null BotController.");
            return;
        }

        WelrenexNetworkManager.Instance.CleanupPlayerController(botToDestroy.PlayerController);
        NetworkServer.Destroy(botToDestroy.PlayerController.OwningProxy.gameObject);
    }

    /// <summary>
    /// Unit kinds a bot may be given; SpawnBot defaults to Soldier.
    /// </summary>
    public enum SupportedBotType
    {
        Soldier,
        Helicopter,
        Mech,
        JetFighter,
        Artillery
    }
}
