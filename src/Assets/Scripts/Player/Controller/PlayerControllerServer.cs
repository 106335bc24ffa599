/*
 * Keeps the server-side state for one player connection: login data, meta inventory, the player's
 * current unit, and the checks that disconnect idle or misbehaving players. A connection first
 * goes through LoggedIn, which registers the controller with ServerPlayerManager by session token
 * and builds the meta state. It then goes through FinalizeClientLogin, which waits for that step
 * before starting the idle check, raising PlayerLoggedIn and offering unit selection. SpawnUnit
 * creates a unit, hooks its death to UnitDiedHandler and finishes ability registration one frame
 * later. Input events move two deadlines forward, and CheckForIdleKick polls them once per second;
 * OnDestroy unregisters any session token still held.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Managers;
using Assets.Scripts.Messages;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Server;
using Assets.Scripts.Spectating;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Units.Network.Remote;
using Assets.Scripts.Utils;
using RSG;
using UnityEngine;
using UnityEngine.Networking;
using WebSocketSharp;
using Assets.Scripts.Utils.Helpers;

namespace Assets.Scripts.Player.Controller
{
    /// <summary>
    /// Main player controller, instantiated on the server for every player connection
    /// </summary>
    public sealed class PlayerControllerServer : BasePlayerController
    {
        /// <summary>
        /// Static, so one subscriber sees logins from every controller. Bots raise it inside
        /// LoggedIn; human players raise it from FinalizeClientLogin once the server-side login
        /// flag is set.
        /// </summary>
        public static event Action<PlayerControllerServer> PlayerLoggedIn;

        /// <summary>
        /// Raised by Reconnected for human players after their living unit is rebound or unit
        /// selection is reopened, just before IsReconnecting is cleared.
        /// </summary>
        public static event Action<PlayerControllerServer> PlayerReconnected;

        /// <summary>
        /// Raised one frame after SpawnUnit creates a unit, after its abilities are registered and
        /// before the returned promise resolves.
        /// </summary>
        public event Action<PlayerControllerServer, BaseUnit> UnitSpawned;

        /// <summary>
        /// Raised by Disconnect after the current unit, if any, is killed. OnDestroy clears all
        /// subscribers.
        /// </summary>
        public event Action<PlayerControllerServer> Disconnected;

        /// <summary>
        /// Compared in LogInputEvent against a counter that any valid input resets, so it limits
        /// consecutive bad inputs. The kick comes on the input after the limit: with 20, the 21st
        /// bad input in a row disconnects the player.
        /// </summary>
        [Range(0, 600)]
        [Tooltip("Maximum amount of malformed inputs to accept before kicking the player out of the game")]
        [SerializeField]
        private int _maxBadInputTolerance = 20;
        
        /// <summary>
        /// Added to Time.time to form _idleDisconnectTime, which only NonEmpty and NoneIdle inputs
        /// push forward. At 0 the idle check is skipped, but the no-input deadline still applies.
        /// </summary>
        [Range(0, 600)]
        [Tooltip("The maximum time allowed (in seconds) for a player to be idle before kicking him out. 0 disables this function.")]
        [SerializeField]
        private float _maxIdleTime = 10f;

        /// <summary>
        /// Measured from UnitSelectionControllerServer.TimeStartedChoosingUnit. For example, if
        /// choosing started at 100 s, the value 30 kicks the player on the first one-second poll at
        /// or after 130 s.
        /// </summary>
        [Tooltip("The maximum time allowed (in seconds) for a player to be idle in unit selection before kicking him out. 0 disables this function.")]
        [Range(0, 600)]
        [SerializeField]
        private float _maxUnitSelectionIdleTime = 30f;

        /// <summary>
        /// Passed to DisableInputHandling at the start of every SpawnUnit call.
        /// </summary>
        [Tooltip("Time to lock input when spawning a new unit for a player.")]
        [SerializeField]
        private float _respawnInputLockDuration = 0.2f;

        [Range(1, 100)]
        [Tooltip("How much cumulative damage the army unit has to deal in order to roll a bonus")]
        [SerializeField]
        private float _damageBonusTreshold = 10;
        
        [HideInInspector] public int MutationPoints;

        /// <summary>
        /// Set to true in OnStartServer and cleared by the next SpawnUnit, which applies the unit's
        /// spawn lock and requests a delayed spawn effect. Being public, other code can set it
        /// again for a new round.
        /// </summary>
        [HideInInspector] public bool IsFirstSpawnInRound;
        /// <summary>
        /// Absolute Time.time deadline after which a player who is alive in a running game counts
        /// as idle. Only meaningful input, unit death, or time outside active play pushes it
        /// forward.
        /// </summary>
        private float _idleDisconnectTime;
        /// <summary>
        /// Absolute deadline for receiving input of any kind. It is built from the connection
        /// config DisconnectTimeout in milliseconds divided by 1000, so a timeout of 10000 gives
        /// Time.time + 10.
        /// </summary>
        private float _noInputReceivedDisconnectionTime;

        public bool IsSimulatingDisconnection { get; set; }
        /// <summary>
        /// Cached from the same GameObject in Awake, so it is null before Awake runs.
        /// </summary>
        public UnitSelectionControllerServer UnitSelectionControllerServer
        {   
            get { return _unitSelectionControllerServer; }
        }

        /// <summary>
        /// Assigned in LoggedIn from SimpleIdGeneratorUtil and passed to every unit this controller
        /// spawns.
        /// </summary>
        public int GameServerId { get; private set; }
        private UnitSelectionControllerServer _unitSelectionControllerServer;

        public InternalLoginResponse LoginResponse { get; private set; }
        public PlayerMetaStateManager PlayerMetaStateManager { get; private set; }
        private PlayerSessionProgressTracker PlayerSessionProgressTracker { get; set; }
        public PlayerSessionProgressTracker PlayerScoreSessionProgressTracker  { get; private set; }

        /// <summary>
        /// Remaining seconds of input lock. DisableInputHandling sets it and FixedUpdate lowers it
        /// every tick without clamping, so it keeps falling below zero after the lock ends.
        /// </summary>
        public float InputDisableTime { get; private set; }
        public float RespawnInputLockDuration { get { return _respawnInputLockDuration; } }
        /// <summary>
        /// float.MinValue from OnStartServer until the first unit death, after which it holds the
        /// Time.time of the latest death.
        /// </summary>
        public float LastUnitDiedTime { get; private set; }

        public bool IsLoggedIn { get; private set; }
        public bool IsReconnecting { get; private set; }
        /// <summary>
        /// True once BindToBotController has stored a non-null controller; everything that treats
        /// bots differently checks this.
        /// </summary>
        public bool IsBot { get { return BotController != null; } }

        public string PlayerName { get; private set; }
        public int PlayerRank { get; private set; }
        public string PlayerId { get; private set; }
        public string PublicId { get; private set; }
        public string SessionToken { get; private set; }
        /// <summary>
        /// Time.time when LoggedIn accepted the login.
        /// </summary>
        public float LoginTime { get; private set; }
        public string ClientSessionId { get; private set; }
        public string ClientGameVersion { get; private set; }
        public string ClientApplicationPlatform { get; private set; }
        /// <summary>
        /// Reflects only the latest ForceDisconnection call that got past its guard: Idle sets it
        /// to true and General sets it back to false.
        /// </summary>
        public bool IsKicked { get; private set; }
        public BotController BotController { get; private set; }
        /// <summary>
        /// Taken from the login response for human players; RegisterAbilities uses it to pick the
        /// bot parameters.
        /// </summary>
        public int PlayerArena { get; set; }

        public string GameLiftPlayerSession { get; private set; }

        /// <summary>
        /// Consecutive bad inputs; GeneralInputReceived resets it to zero.
        /// </summary>
        private int _badInputCounter;
        /// <summary>
        /// Set at the end of LoggedIn. FinalizeClientLogin waits on this flag, because for human
        /// players IsLoggedIn is only set once finalization completes.
        /// </summary>
        private bool _serverControllerLoggedIn;

        /// <summary>
        /// Debug command: outside DebugMode it logs an error and does nothing, and it is ignored
        /// unless the game is Running. Otherwise it kills every living BaseMonster in the scene
        /// with Kill(false).
        /// </summary>
        public void CmdForceKillMonsters()
        {
            if (!StaticConfigurationManager.SharedConfiguration.DebugMode)
            {
                Debug.LogError("CmdForceKillMonsters called on production!!!");
                return;
            }

            if (CobraStateMachine.Instance.GameState != GameStateType.Running)
            {
                return;
            }

            // FindObjectsOfType scans all loaded objects; the foreach below casts each result to
            // BaseMonster.
            var monsters = FindObjectsOfType(typeof (BaseMonster));
            foreach (BaseMonster monster in monsters)
            {
                if (monster.Damageable.IsAlive)
                {
                    monster.Damageable.Kill(false);
                }
            }
        }

        /// <summary>
        /// Debug command with the same DebugMode and Running guards. It kills every living defense
        /// point, then moves all monsters to the position of the last one killed.
        /// </summary>
        public void CmdForceKillDefensePoints()
        {
            if (!StaticConfigurationManager.SharedConfiguration.DebugMode)
            {
                Debug.LogError("CmdForceKillDefensePoints called on production!!!");
                return;
            }

            if (CobraStateMachine.Instance.GameState != GameStateType.Running)
            {
                return;
            }

            var defensePoints = FindObjectsOfType(typeof(DefensePoint));
            var killLocation = Vector3.zero;
            foreach (DefensePoint defensePoint in defensePoints)
            {
                var damageable = defensePoint.GetComponent<Damageable>();
                if (damageable != null && damageable.IsAlive)
                {
                    killLocation = damageable.transform.position;
                    damageable.Kill(false);
                }
            }

            // killLocation stays at zero when no living defense point was found, and then the
            // monsters are left where they are. A point killed exactly at the origin is handled
            // the same way.
            if (killLocation == Vector3.zero)
            {
                return;
            }

            var monsters = FindObjectsOfType(typeof(BaseMonster));
            foreach (BaseMonster monster in monsters)
            {
                monster.transform.position = killLocation;
            }
        }

        /// <summary>
        /// Only works in Running or UnitSelection and while no monster selection is open. It kills
        /// the current unit with the default Kill arguments, then asks the selection controller to
        /// show unit selection.
        /// </summary>
        public void CmdChangeUnit()
        {
            if ((CobraStateMachine.Instance.GameState != GameStateType.Running && CobraStateMachine.Instance.GameState != GameStateType.UnitSelection) || UnitSelectionControllerServer.IsSelectingMonster)
                return;

            if (Unit != null)
            {
                Unit.Damageable.Kill();
            }

            if (!UnitSelectionControllerServer.IsSelectingMonster)
            {
                UnitSelectionControllerServer.TryShowUnitSelectionToClient();
            }
        }

        /// <summary>
        /// Returns false for null input and true outright for bots, DevMode or disabled ability
        /// validation. Otherwise every non-None ability must be builtin in its metadata or owned in
        /// the armory at a level above zero. For example, [A, None, B] with A builtin and B at
        /// level 0 fails on B.
        /// </summary>
        [Server]
        public bool ValidateEquippedItemsSelection(UnitEquippedItems equippedItems)
        {
            if (equippedItems == null)
            {
                Debug.LogWarning("Player attempted to select null equipped items!");
                return false;
            }

            if (IsBot || StaticConfigurationManager.GameServerConfiguration.DevMode ||
                !StaticConfigurationManager.GameServerConfiguration.ValidateAbilities)
            {
                return true;
            }

            // Human players need meta state from LoggedIn or DataUpdated to check ownership, so
            // without it the selection is refused.
            if (PlayerMetaStateManager == null)
            {
                Debug.LogWarning("Player attempted to select equipped items without a PlayerMetaStateManager being created!");
                return false;
            }

            foreach (AbilityType ability in equippedItems.Abilities)
            {
                if (ability == AbilityType.None)
                {
                    continue;
                }

                var dynamicAbilityMetadata =
                    DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(ability);
                if (dynamicAbilityMetadata != null && dynamicAbilityMetadata.IsBuiltin)
                {
                    continue;
                }

                var armoryItem = PlayerMetaStateManager.GetArmoryItemDataById(ability);
                if (armoryItem == null || armoryItem.Level == 0)
                {
                    Debug.LogWarning(string.Format("Player tried to equip item he doesn't have! ({0})", ability));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only allowed while the player's unit exists and is dead. The id is resolved on the
        /// server, and the target must carry an ISpectateable component. Unknown ids and objects
        /// that can't be spectated are ignored without notice.
        /// </summary>
        public void CmdTrySpectateArmyUnit(uint unitNetworkId)
        {
            if (Unit == null || Unit.Damageable.IsAlive)
            {
                return;
            }

            var localObjectForID = NetworkServer.FindLocalObject(new NetworkInstanceId(unitNetworkId));
            if (localObjectForID == null)
            {
                return;
            }
            
            var spectateableComponent = localObjectForID.GetComponent<ISpectateable>();
            if (spectateableComponent == null)
            {
                return;
            }

            // Spectating goes through the dead unit's NetworkViewArea, not through the controller.
            Unit.NetworkViewArea.Spectate(spectateableComponent);
        }

        /// <summary>
        /// Caches the selection controller after the base class has set itself up.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _unitSelectionControllerServer = GetComponent<UnitSelectionControllerServer>();
        }

        /// <summary>
        /// A null bot controller is ignored. Otherwise the controller becomes a bot (IsBot reads
        /// BotController) and MutationPoints and PlayerRank start at 1. LoggedIn keeps this rank
        /// for bots, because it only copies the rank from the response for human players.
        /// </summary>
        [Server]
        public void BindToBotController(BotController botController)
        {
            if (botController == null)
            {
                return;
            }

            BotController = botController;
            MutationPoints = 1;
            PlayerRank = 1;
        }

        /// <summary>
        /// After the base association, human players get a UnitSpawnedMessage with the new unit's
        /// netId; bots have no client to notify.
        /// </summary>
        protected override void InternalUnitAssosicated(BaseUnit unit, bool shouldSendId)
        {
            base.InternalUnitAssosicated(unit, shouldSendId);

            if (IsBot)
            {
                return;
            }

            SendUnitIdMessage();
        }

        /// <summary>
        /// Does nothing when there is no client controller, or the connection is missing or already
        /// closed. IsKicked is set before the network manager disconnects the client.
        /// </summary>
        [Server]
        public void ForceDisconnection(ForcedDisconnectionType forcedDisconnectionType)
        {
            if (ClientController == null || connectionToClient == null || !connectionToClient.isConnected)
            {
                return;
            }

            IsKicked = forcedDisconnectionType == ForcedDisconnectionType.Idle;

            WelrenexNetworkManager.Instance.DisconnectClient(connectionToClient, forcedDisconnectionType);
        }

        /// <summary>
        /// Bots are skipped. A living unit gets its network handlers rebound and its id sent again
        /// one frame later, flagged as a reconnection; otherwise unit selection is reopened. Either
        /// way, PlayerReconnected fires and both reconnection flags are cleared.
        /// </summary>
        [Server]
        public void Reconnected()
        {
            if (IsBot)
            {
                return;
            }

            if (Unit != null && Unit.Damageable.IsAlive)
            {
                Unit.RebindNetworkUnitHandlers();
                PromiseUtils.WaitForEndOfFrame(1).Done(() =>
                {
                    SendUnitIdMessage(true);
                });
            }
            else
            {
                UnitSelectionControllerServer.TryShowUnitSelectionToClient();
            }

            PlayerReconnected.SafeInvoke(this, true);
            IsReconnecting = false;
            IsSimulatingDisconnection = false;
            Debug.LogFormat("Completed reconnection for player: {0}", PlayerName);
        }

        /// <summary>
        /// Keeps the controller's rank and the meta player data in step; the meta copy is only
        /// written when it exists.
        /// </summary>
        [Server]
        public void UpdatePlayerRank(int newRank)
        {
            PlayerRank = newRank;

            if (PlayerMetaStateManager != null && PlayerMetaStateManager.PlayerData != null)
            {
                PlayerMetaStateManager.PlayerData.Rank = newRank;
            }
        }

        /// <summary>
        /// The guard checks IsLoggedIn, which for human players is only set later by
        /// FinalizeClientLogin. It does block a second login for bots, which set it here.
        /// </summary>
        [Server]
        public void LoggedIn(string sessionToken, InternalLoginResponse response, string gameLiftPlayerSession = null , string clientSessionId = null, string clientGameVersion = null, string clientApplicationPlatform = null)
        {
            if (IsLoggedIn)
            {
                Debug.LogWarning("Player attempted to log in more than once!");
                return;
            }

            LoginTime = Time.time;
            GameServerId = SimpleIdGeneratorUtil.GenerateId();
            LoginResponse = response;
            ClientSessionId = clientSessionId;
            SessionToken = sessionToken;
            GameLiftPlayerSession = gameLiftPlayerSession;
            ClientApplicationPlatform = clientApplicationPlatform;
            ClientGameVersion = clientGameVersion;

			// The session token is the key in ServerPlayerManager; OverrideForBot and OnDestroy
			// unregister under the same key.
			ServerPlayerManager.RegisterPlayer(SessionToken, this);

            PlayerMetaStateManager = new PlayerMetaStateManager(response.Items, null, response.PlayerData, null);

            PlayerId = response.PlayerId;
            PublicId = response.PublicId;
            // The display name goes through RTLHelper.ReverseIfRTL before it is stored.
            PlayerName = RTLHelper.ReverseIfRTL(response.Name);

            // Bots have no client to finalize, so their login completes here. Human players
            // instead get two session progress trackers, differing only in the boolean flag, plus
            // rank and arena from the response.
            if (IsBot)
            {
                IsLoggedIn = true;
                PlayerLoggedIn.SafeInvoke(this, true);
            }
            else
            {
                PlayerSessionProgressTracker = new PlayerSessionProgressTracker(SessionToken, this, true);
                PlayerScoreSessionProgressTracker =  new PlayerSessionProgressTracker(SessionToken, this, false);
				PlayerRank = response.PlayerData.Rank;
                PlayerArena = response.PlayerData.Arena;
            }

            // Marks the server half of the login as done, which the wait in FinalizeClientLogin is
            // polling for.
            _serverControllerLoggedIn = true;
        }

        [Server]
        private void ShowUnitSelectionToClient()
        {
            UnitSelectionControllerServer.TryShowUnitSelectionToClient();
        }

        /// <summary>
        /// Override player token only if this is a bot
        /// </summary>
        [Server]
        public void OverrideForBot(string newToken)
        {
            if (!IsBot)
            {
                Debug.LogWarning("Tried to override session token for non-bot controller!");
                return;
            }

            Debug.Log("Overriding session token for player");

            // The old token is unregistered before the new one is registered, so the manager never
            // holds this controller under both keys. PlayerId is set to the new token as well.
            ServerPlayerManager.UnregisterPlayer(SessionToken);
            SessionToken = newToken;
            PlayerId = newToken;
			ServerPlayerManager.RegisterPlayer(newToken, this);
        }

        /// <summary>
        /// Called on the server whenever player meta data has changed, for example after buying an item in the store
        /// </summary>
        [Server]
        public void DataUpdated(InternalLoginResponse response)
        {
            // Replaces the whole meta manager instead of merging, so any PlayerMetaStateManager
            // reference taken earlier keeps pointing at the old instance.
            PlayerMetaStateManager = new PlayerMetaStateManager(response.Items, null, response.PlayerData, null);
        }

        /// <summary>
        /// Needs PlayerMetaStateManager to have been created by LoggedIn or DataUpdated; called
        /// earlier it throws a NullReferenceException.
        /// </summary>
        [Server]
        public void UpdatePlayerData(PlayerData playerData)
        {
            PlayerMetaStateManager.UpdatePlayerData(playerData);
        }

        /// <summary>
        /// Polls once per second. It first checks for a unit-selection timeout. When the player is
        /// not in active play (no living unit, game not Running, or choosing a unit), it pushes
        /// both deadlines forward so that time doesn't count. Otherwise it kicks on a passed
        /// no-input or idle deadline. For example, with _maxIdleTime 10 and the last meaningful
        /// input at 50 s, a living player is kicked at the first poll at or after 60 s.
        /// </summary>
        [Server]
        private IEnumerator CheckForIdleKick()
        {
            while (true)
            {
                // Let bots stay indefinitely.
                if (IsBot)
                {
                    yield break;
                }

                // Selection idleness is measured from when choosing started, not from the last
                // input.
                if (_maxUnitSelectionIdleTime > 0 && UnitSelectionControllerServer.IsChoosingUnit && Time.time >= (UnitSelectionControllerServer.TimeStartedChoosingUnit + _maxUnitSelectionIdleTime))
                {
                    Debug.LogFormat("Disconnected player {0} for being idle in unit selection in maximum allowed time.", PlayerName);
                    ForceDisconnection(ForcedDisconnectionType.Idle);
                }
                else if (Unit == null || !Unit.Damageable.IsAlive || CobraStateMachine.Instance.GameState != GameStateType.Running || UnitSelectionControllerServer.IsChoosingUnit)
                {
                    // Both deadlines are pushed forward on every poll here, so active play always
                    // starts with a full window.
                    _idleDisconnectTime = Time.time + _maxIdleTime;
                    _noInputReceivedDisconnectionTime = Time.time + (float) NetworkManager.singleton.connectionConfig.DisconnectTimeout / 1000;
                }
                else
                {
                    // Received no input messages from allowed time has passed
                    if (Time.time >= _noInputReceivedDisconnectionTime)
                    {
                        Debug.LogFormat("Disconnected player {0} after not receiving input messages in allowed time.", PlayerName);
                        ForceDisconnection(ForcedDisconnectionType.Idle);
                        // After an input-based kick the coroutine ends, so the player is not
                        // disconnected again on later polls.
                        break;
                    }

                    // Idle for longer than the allowed time
                    if (_maxIdleTime > 0 && Time.time >= _idleDisconnectTime)
                    {
                        Debug.LogFormat("Disconnected player {0} for being idle in maximum allowed time.", PlayerName);
                        ForceDisconnection(ForcedDisconnectionType.Idle);
                        break;
                    }
                }

                yield return new WaitForSeconds(1);
            }
        }

        /// <summary>
        /// Zero or negative values are ignored. A positive value replaces the remaining lock, even
        /// when it is shorter.
        /// </summary>
        [Server]
        public void DisableInputHandling(float timePeriod)
        {
            if (timePeriod <= 0)
            {
                return;
            }

            InputDisableTime = timePeriod;
        }

        /// <summary>
        /// Locks input, creates and associates the unit, wires its death handling, and returns a
        /// promise that resolves one frame later. Callers therefore get the unit only after its
        /// abilities are registered and UnitSpawned has fired.
        /// </summary>
        [Server]
        public IPromise<BaseUnit> SpawnUnit(UnitEquippedItems selectedUnitData, Vector3? position = null)
        {
            DisableInputHandling(_respawnInputLockDuration);

            var promise = new Promise<BaseUnit>();

            var unit = UnitSpawnUtil.SpawnUnitPrefab(selectedUnitData.UnitType, position, selectedUnitData, PlayerName, GameServerId);
            // For example, unit type T for a bot called P is named "T-Bot (P)", and the same type
            // for a human player is named "T (P)".
            unit.name = string.Format("{0}{1} ({2})", unit.Type, IsBot ? "-Bot" : string.Empty, unit.PlayerName);

            // Passing true makes InternalUnitAssosicated send the unit id to a human client right
            // away.
            AssociateUnit(unit, true);

            var shouldDelaySpawn = false;
            // Only the first spawn since OnStartServer, or since the flag was set again, gets the
            // spawn lock and the delayed spawn effect.
            if (IsFirstSpawnInRound)
            {
                unit.HandleSpawnLock();

                IsFirstSpawnInRound = false;
                shouldDelaySpawn = true;
            }

            if (selectedUnitData.UnitType.IsUnitTypeMonster())
            {
                MonsterSpawnManager.Instance.RegisterMonsterSpawn(this);
            }

            // Unity's overloaded bool check on this skips the handler once the controller is
            // destroyed or inactive, because the unit can outlive it.
            unit.Damageable.Died += damageable =>
            {
                if (!this || !gameObject.activeSelf)
                {
                    return;
                }

                // The respawn prompt goes only to human players with a ready connection whose army
                // unit died during a running game.
                if (!IsBot && connectionToClient != null && connectionToClient.isReady && unit.IsArmy &&
                    CobraStateMachine.Instance.GameState == GameStateType.Running)
                {
                    OwningProxy.CallTargetShowRespawn(connectionToClient, !ClientController.NetworkMountableUnitControls.IsMounting, MonoSingleton<GlobalConfigManager>.instance.PlayerRespawnTime);
                }

                LastUnitDiedTime = Time.time;
                // The second argument means only army units are destroyed after the respawn delay.
                StartCoroutine(UnitDiedHandler(unit, unit.IsArmy));
            };

            // The rest of the setup runs one frame later, and only then are abilities registered,
            // the spawn effect played and the spawned sync var set.
            PromiseUtils.WaitForEndOfFrame(1).Done(() =>
            {
                RegisterAbilities(unit, selectedUnitData);
                var remoteNetworkedUnit = unit.GetComponentInChildren<RemoteNetworkedUnit>();
                if (remoteNetworkedUnit)
                {
                    remoteNetworkedUnit.CallRpcActivateSpawnEffect(shouldDelaySpawn);
                }

                unit.NetworkUnitSpawnedSyncVar = true;
                
                UnitSpawned.SafeInvoke(this, Unit, true);

                promise.Resolve(unit);
            });

            return promise;
        }

        /// <summary>
        /// Handles exactly three ability slots. An empty slot takes the metadata with the same Slot
        /// and Index 0, and that id is written back into selectedUnitData; if none exists the slot
        /// is skipped. Bots read their level from the arena's bot parameters (1 if missing).
        /// DevMode human players get 1. Everyone else gets their armory level, or 1 when the item
        /// isn't owned.
        /// </summary>
        private void RegisterAbilities(BaseUnit unit, UnitEquippedItems selectedUnitData)
        {
            if (selectedUnitData == null)
            {
                Debug.LogErrorFormat("Unit {0} has null selectedUnitData!", unit.name);
                return;
            }

			DynamicAbilityMetadata[] abilities = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(unit.Type, null); 

            if (abilities == null)
            {
                Debug.LogErrorFormat("Got null abilities for unit type {0}!", unit.Type);
                return;
            }

            // The indexer on selectedUnitData is read and written by slot, so default fill-ins
            // change the caller's object.
            for (var abilityIndex = 0; abilityIndex < 3; abilityIndex++)
            {
                if (selectedUnitData[abilityIndex] == AbilityType.None)
                {
                    var defaultAbilityMetadata = abilities.FirstOrDefault(metadata => metadata.Slot == abilityIndex && metadata.Index == 0);
                    if (defaultAbilityMetadata != null)
                    {
                        selectedUnitData[abilityIndex] = defaultAbilityMetadata.Id;
                    }
                    else
                    {
                        continue;
                    }
                }

                int abilityLevel;
                // A DevMode human player has no BotController and falls through to level 1.
                if (IsBot || StaticConfigurationManager.GameServerConfiguration.DevMode)
                {
                    if (BotController != null)
                    {
                        var botParameters = AiTools.GetBotParameters(unit.Type, PlayerArena);
                        if (botParameters == null)
                        {
                            Debug.LogErrorFormat("Got null bot parameters for type {0} arena {1} - falling back to level 1", unit.Type, PlayerArena);

                            abilityLevel = 1;
                        }
                        else
                        {
                            abilityLevel = botParameters.AbilityLevels;
                        }
                    }
                    else
                    {
                        // May be a legacy DevMode server and we have not overridden the slot yet, set to level 1
                        abilityLevel = 1;
                    }
                }
                else
                {
                    // Unowned abilities still register at level 1. A warning is logged only when
                    // the ability is not builtin and validation is on.
                    var armoryItem = PlayerMetaStateManager.GetArmoryItemDataById(selectedUnitData[abilityIndex]);
                    if (armoryItem == null)
                    {
                        var dynamicAbilityMetadata =
                            DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(selectedUnitData[abilityIndex]);
                        if (dynamicAbilityMetadata == null || !dynamicAbilityMetadata.IsBuiltin)
                        {
                            if (StaticConfigurationManager.GameServerConfiguration.ValidateAbilities)
                            {
                                Debug.LogWarningFormat("Player spawned unit {0} with {1}, but GetArmoryItemDataById is null!", unit.Type, selectedUnitData[abilityIndex]);
                            }
                        }

                        abilityLevel = 1;
                    }
                    else
                    {
                        abilityLevel = armoryItem.Level;
                    }
                }

                unit.RegisterAbility(selectedUnitData[abilityIndex], abilityLevel);
            }

            // Counted after defaults were written back, so a slot filled with a default counts and
            // a slot with no default does not.
            var abilityCount = selectedUnitData.Abilities.Count(ability => ability != AbilityType.None);
            unit.SetAbilityCount(abilityCount);

            unit.MarkAllAbilitiesRegistered();
        }

        /// <summary>
        /// Kills the unit at once but destroys its GameObject only after the respawn time, then
        /// raises Disconnected.
        /// </summary>
        [Server]
        public void Disconnect()
        {
            if (Unit != null)
            {
                Unit.Damageable.Kill(false);
                Destroy(Unit.gameObject, MonoSingleton<GlobalConfigManager>.instance.PlayerRespawnTime);
            }

            Disconnected.SafeInvoke(this, true);
        }

        /// <summary>
        /// Needs both Unit and connectionToClient to be set. The isReconnection flag lets the
        /// client tell a reconnect from a fresh spawn.
        /// </summary>
        [Server]
        private void SendUnitIdMessage(bool isReconnection = false)
        {
            var unitNetId = Unit.netId.Value;

            var message = new UnitSpawnedMessage(unitNetId) { isReconnection = isReconnection };
            connectionToClient.SendByChannel(49, message, 4);
        }

        [Server]
        public override void OnStartServer()
        {
	        base.OnStartServer();

            // Starting at float.MinValue makes Time.time - LastUnitDiedTime very large before the
            // first death.
            LastUnitDiedTime = float.MinValue;
            IsFirstSpawnInRound = true;
        }

        /// <summary>
        /// Sets the flag that Reconnected clears once the reconnection completes.
        /// </summary>
        public void FlagControllerForReconnection()
        {
            IsReconnecting = true;
        }

        /// <summary>
        /// Finally instigates a fully logged in player, given this controller has a LoggedIn object. This is done this way so that the client order is discrete from the server order.
        /// </summary>
        public void FinalizeClientLogin()
        {
            // IsLoggedIn is already true only if this controller finished a login earlier, so this
            // call is treated as a reconnection.
            if (IsLoggedIn)
            {
                // Reconnection.
                Reconnected();
            }
            else
            {
                // New login.
                PromiseUtils.WaitForCondition(() => _serverControllerLoggedIn, 5).Done(() =>
                {
                    // Waits for _serverControllerLoggedIn with a limit of 5. Idle tracking runs
                    // only on an instance without authority and when the config enables it. Both
                    // deadlines are set before the coroutine starts, so its first poll does not
                    // test them while they are still zero.
                    if (!hasAuthority && StaticConfigurationManager.GameServerConfiguration.DisconnectIdlePlayers)
                    {
                        _idleDisconnectTime = Time.time + _maxIdleTime;
                        _noInputReceivedDisconnectionTime = Time.time + (float) NetworkManager.singleton.connectionConfig.DisconnectTimeout / 1000;
                        StartCoroutine(CheckForIdleKick());
                    }
                    // Set only here for human players, after server login is done, so the login
                    // guard and the reconnection branch above depend on this order.
                    IsLoggedIn = true;
                    PlayerLoggedIn.SafeInvoke(this, true);
                    
                    ShowUnitSelectionToClient();

                    Debug.LogFormat("Client controller created, client successfully logged in! PlayerName: {0}", PlayerName);
                });
            }
        }

        /// <summary>
        /// Any input, even an empty one, shows the connection is alive. It pushes the no-input
        /// deadline and clears the bad-input streak, but not the idle deadline.
        /// </summary>
        private void GeneralInputReceived()
        {
            _noInputReceivedDisconnectionTime = Time.time + (float) NetworkManager.singleton.connectionConfig.DisconnectTimeout / 1000;
            _badInputCounter = 0;
        }

        /// <summary>
        /// Meaningful input also pushes the idle deadline, by _maxIdleTime from now.
        /// </summary>
        private void NoneIdleInputReceived()
        {
            GeneralInputReceived();
            _idleDisconnectTime = Time.time + _maxIdleTime;
        }

        /// <summary>
        /// Empty and general inputs only keep the connection alive, while non-empty and non-idle
        /// inputs also reset idleness. Bad inputs add to the streak, and an unknown value throws.
        /// </summary>
        [Server]
        public void LogInputEvent(InputEventType inputEvent)
        {
            switch (inputEvent)
            {
                case InputEventType.EmptyInputReceived:
                case InputEventType.GeneralInputReceived:
                    GeneralInputReceived();
                    break;
                case InputEventType.NonEmptyInputReceived:
                case InputEventType.NoneIdleInputReceived:
                    NoneIdleInputReceived();
                    break;
                case InputEventType.BadInputReceived:
                    _badInputCounter++;
                    // The check is strictly greater than, so with a tolerance of 20 the disconnect
                    // happens on the 21st consecutive bad input, and again on each later one until
                    // a good input resets the counter.
                    if (_badInputCounter > _maxBadInputTolerance)
                    {
                        Debug.LogFormat("Received more than {0} consecutive bad inputs from player {1}, disconnecting.", _maxBadInputTolerance, PlayerName);
                        ForceDisconnection(ForcedDisconnectionType.General);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("inputEvent", inputEvent, null);
            }
        }

        [Server]
        private IEnumerator UnitDiedHandler(BaseUnit diedUnit, bool shouldDestroy)
        {
            // Setting respawn allowed time to twice the respawn delay, so players won't be disconnected for being idle during respawn time.
            _noInputReceivedDisconnectionTime = _idleDisconnectTime = Time.time + MonoSingleton<GlobalConfigManager>.instance.PlayerRespawnTime * 2;
            // For example, with a respawn time of 5 s and a death at 100 s, both deadlines move to
            // 110 s. Only army units are destroyed after the delay; the null check uses Unity's
            // destroyed-object test, since the unit may already be gone.
            if (shouldDestroy)
            {
                yield return new WaitForSeconds(MonoSingleton<GlobalConfigManager>.instance.PlayerRespawnTime);

                if (diedUnit != null)
                {
                    NetworkServer.Destroy(diedUnit.gameObject);
                }
            }
        }

        private void FixedUpdate()
        {
            // Inside FixedUpdate, Unity returns the fixed timestep from Time.deltaTime, so the
            // lock drains by one physics step per tick.
            InputDisableTime -= Time.deltaTime;
        }

        private void OnDestroy()
        {
            // Only the instance events are cleared; the static login and reconnection events keep
            // their subscribers.
            UnitSpawned = null;
            Disconnected = null;

            if (PlayerSessionProgressTracker != null)
            {
                PlayerSessionProgressTracker.Dispose();
            }
            if (PlayerScoreSessionProgressTracker != null)
            {
                PlayerScoreSessionProgressTracker.Dispose();
            }

            // A controller destroyed while still registered would leave a stale entry keyed by its
            // token, so it is logged as critical and removed here.
            if (!SessionToken.IsNullOrEmpty() && ServerPlayerManager.IsPlayerRegisteredWithSessionToken(SessionToken))
            {
                Debug.LogErrorFormat("[CRITICAL] Player controller destroyed ({0}) while still registered in ServerPlayerManager!!!", PlayerId);

                ServerPlayerManager.UnregisterPlayer(SessionToken);
            }
        }
    }
}
