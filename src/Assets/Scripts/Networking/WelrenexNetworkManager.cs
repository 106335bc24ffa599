/*
 * Decides at startup, from the tutorial state, the meta-server login and a "-t" command-line flag,
 * whether this process hosts, runs a dedicated server, or joins as a client, and then runs
 * connection setup and teardown on both sides. On the server, each new connection gets a handshake
 * record. When the client reports ready, the server marks it not ready and sends the current
 * resource version; once the client echoes the handshake, the server spawns its player object and
 * sets it ready. Clients answer the handshake, showing a connection-lost popup on forced or failed
 * disconnection, and reconnect when told to. Server-side disconnects destroy or hand off player
 * objects and notify the meta server. Static fields carry role flags and game-server parameters
 * across the scene load started by ConnectToGameServer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using Assets.Scripts.Messages;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Serialization;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.Types;
using Assets.Scripts.Units.Network;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.BuildTool;
using InfraClient.Logging;
using InfraClient.Logging.Configuration;
using MideRel.Configuration.BuiltIn;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using MideRel.ServerComms.GameServerComms;
using RSG;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using Environment = System.Environment;
using Random = UnityEngine.Random;

namespace Assets.Scripts.Networking
{
    /// <summary>
    /// Acts as a single scene manager: Start removes the component from any second instance, so
    /// only the instance found by Instance configures networking.
    /// </summary>
    public class WelrenexNetworkManager : NetworkManager
    {
        /// <summary>
        /// Session id used by Host, JoinLocal and the QA and dev branches of JoinAws, in place of
        /// the one stored by ConnectToGameServer.
        /// </summary>
        private const string GameLiftGameSessionDevKey = "DEV_GAME_SESSION_KEY";

        /// <summary>
        /// Seconds DisconnectClient waits between sending the forced-disconnection message and
        /// dropping the connection, so the message can arrive first.
        /// </summary>
        private const float DELAYED_CLIENT_DISCONNECT_TIME = 5f;

        /// <summary>
        /// Used in both directions: the server sends a HandshakeMessage carrying its version, and
        /// the client answers with an EmptyMessage on the same id.
        /// </summary>
        private const short HandshakeMessageId = 56;
        /// <summary>
        /// Sent by the server in DisconnectClient and read by the client in
        /// OnClientForceDisconnect.
        /// </summary>
        private const short ForceDisconnectionMessageId = 61;
        /// <summary>
        /// Channel index passed to every SendByChannel call here, for both handshake and
        /// forced-disconnection messages.
        /// </summary>
        private const int ReliableFragmentedSequencedChannel = 4;

        /// <summary>
        /// Reason applied to the next client disconnect. While it is NormalDisconnection no popup
        /// is shown, and while it is ShouldReconnect OnClientDisconnect rejoins. It is set through
        /// SetDefaultForcedDisconnectionType, the connect timeout and forced-disconnection
        /// messages, and nothing here resets it.
        /// </summary>
        private ForcedDisconnectionType _forcedDisconnectionType;

        /// <summary>
        /// Read once per client start by ConnectTimeout; if the client is still not connected after
        /// this many seconds, the attempt is reported as a Timeout.
        /// </summary>
        [Range(5f, 60f)]
        [Tooltip("The time in seconds to wait before giving up on connecting to server")]
        [SerializeField] private float _clientConnectionTimeout = 10;

        [Range(0, 10)]
        [Tooltip("The time to wait for a new connection to send a login request before disconnecting it (Server side)")]
        [SerializeField] private float _noLoginTimeout = 3;

        // connection Urls;
        public RemoteServerUrls RemoteServerUrl;
        /// <summary>
        /// Maps each RemoteServerUrls member to a host address; JoinAws picks the QA or dev entry
        /// when the matching client configuration flag is set.
        /// </summary>
        private Dictionary<RemoteServerUrls, string> _serverUrls = new Dictionary<RemoteServerUrls, string>
        {
            { RemoteServerUrls.DevServer, "203.0.113.10" },
            { RemoteServerUrls.QAServer, "qa-server.example" }
        };

        /// <summary>
        /// Both enum members have entries, so this lookup finds an address for either serialized
        /// choice.
        /// </summary>
        private string remoteServerUrlString { get { return _serverUrls[RemoteServerUrl]; } }

        /// <summary>
        /// Raised when the player confirms the connection-lost popup, carrying the reason that was
        /// shown.
        /// </summary>
        public static event Action<ForcedDisconnectionType> ClientDisconnectedForcefully;

        /// <summary>
        /// Raised on every client disconnect, before any reconnect or popup.
        /// </summary>
        public static event Action ClientDisconnectedFromServer;

        /// <summary>
        /// Raised by CleanupPlayerController only for logged-in players, after they are
        /// unregistered and the count is lowered.
        /// </summary>
        public event Action<PlayerControllerServer> EndPlayerDisconnection;
        /// <summary>
        /// Raised in OnServerDisconnect for each player controller, before it is cleaned up or
        /// handed to a bot.
        /// </summary>
        public event Action<PlayerControllerServer> StartPlayerDisconnection;
        /// <summary>
        /// Raised once the listener is open, after any meta-server start request and asset version
        /// load have finished.
        /// </summary>
        public event Action ServerStarted;

        /// <summary>
        /// Set by StartHost or StartClient and never assigned on a dedicated server, which is why
        /// IsConnected checks IsClient first.
        /// </summary>
        private NetworkClient _client;

        private int _connectedPlayerAmount;
        /// <summary>
        /// Every assignment raises ConnectedPlayerAmountChanged with the new value, including the
        /// increments on login and decrements on cleanup.
        /// </summary>
        public int ConnectedPlayerAmount
        {
            get { return _connectedPlayerAmount; }
            set
            {
                _connectedPlayerAmount = value;
                ConnectedPlayerAmountChanged.SafeInvoke(value);
            }
        }

        /// <summary>
        /// Created once per process as "S_" followed by a new GUID, so it stays the same for the
        /// life of the process.
        /// </summary>
        private static readonly string _serverId =
            string.Format("{0}_{1}", "S", Guid.NewGuid());

        public static string ServerId {  get { return _serverId; } }

        public event Action<int> ConnectedPlayerAmountChanged;

        private static WelrenexNetworkManager _instance;
        /// <summary>
        /// Searches the scene on first access and caches the result; because a destroyed Unity
        /// object compares equal to null, a later access searches again.
        /// </summary>
        public static WelrenexNetworkManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<WelrenexNetworkManager>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Set together with IsServer by each role method; Host sets both to true, and static
        /// storage lets other code read them without the instance.
        /// </summary>
        public static bool IsClient { get; private set; }
        public static bool IsServer { get; private set; }

        /// <summary>
        /// Remembers how the client last joined so Reconnect repeats the same path; its default
        /// value is Local.
        /// </summary>
        private ConnectionType _connectionType;

        /// <summary>
        /// Per-connection handshake state; DidComplete is set to true once, when the client echoes
        /// the handshake.
        /// </summary>
        private class HandshakeData
        {
            public bool DidComplete = false;
        }

        /// <summary>
        /// Entries are added in OnServerConnect and removed in OnServerDisconnect. A connection
        /// without an entry counts as not handshaken, but OnServerCompleteHandshake indexes it
        /// directly, so that path needs the entry to exist.
        /// </summary>
        private readonly Dictionary<NetworkConnection, HandshakeData> _connectionHandshakes = new Dictionary<NetworkConnection, HandshakeData>();

        /// <summary>
        /// IsClient is checked first so _client is not read on a dedicated server, where it stays
        /// unassigned.
        /// </summary>
        public bool IsConnected { get { return IsClient && _client.isConnected; } }

        public static string GameSessionId { get; private set; }
        public static string PlayerSessionId { get; private set; }

        /// <summary>
        /// True when the editor configuration asks for a local connection, or when a "-t" argument
        /// is present.
        /// </summary>
        private bool _connectLocally;
        /// <summary>
        /// _serverUrl and _port are static so they survive the game-scene load started by
        /// ConnectToGameServer; JoinAws reads them in its default branch.
        /// </summary>
        private static string _serverUrl;
        private static int _port;
        /// <summary>
        /// When nonzero, Server listens on this port instead of the inspector's networkPort.
        /// </summary>
        public static int GameliftPort = 0;

        /// <summary>
        /// Handle of the running ConnectTimeout coroutine, or null when none is running, in which
        /// case TryStopConnectionTimeoutCoroutine does nothing.
        /// </summary>
        private Coroutine _connectionTimeoutCoroutine;

        /// <summary>
        /// Stops every network role and clears server and client scene state before Shutdown tears
        /// down the transport. It then clears the subscribers of every event except
        /// ClientDisconnectedForcefully and InternalPlayerLeft.
        /// </summary>
        private void OnDestroy()
        {
            StopClient();
            StopServer();
            StopHost();
            ServerPlayerManager.Clear();
            NetworkServer.Reset();
            ClientScene.DestroyAllClientObjects();
            ClientScene.ClearSpawners();

            Shutdown();
            PlayerControllerServer.PlayerLoggedIn -= OnPlayerLoggedIn;

            // Action cleanup
            ConnectedPlayerAmountChanged = null;
            EndPlayerDisconnection = null;
            StartPlayerDisconnection = null;
            ServerStarted = null;
            ClientDisconnectedFromServer = null;
        }

        private void Start()
        {
            // Registered before any of the promises created further down.
            PromiseUtils.ListenToUnhandledPromiseExceptions();

            // Any instance other than the cached one removes itself and skips all setup, so
            // connection settings and role selection happen only once.
            if (Instance != null && Instance != this)
            {
                Destroy(this);
                return;
            }

            runInBackground = false;
            Application.targetFrameRate = 30;

            // These connection settings are applied before any StartHost, StartServer or
            // StartClient call below, since the configuration is taken when the host, server or
            // client is created.
            connectionConfig.NetworkDropThreshold = 10;
            maxDelay = 0.01f;
            connectionConfig.PacketSize = 1024;
            connectionConfig.MaxCombinedReliableMessageCount = 5;
            connectionConfig.MaxCombinedReliableMessageSize = 400;
            connectionConfig.MaxSentMessageQueueSize = 256;
            connectionConfig.AcksType = ConnectionAcksType.Acks64;

            InitLoggingService();

            // Update ClientConfiguration through Editor
            _connectLocally = StaticConfigurationManager.ClientConfiguration.ConnectLocal;

            // Set client type through Builder
            var commandLineArgs = Environment.GetCommandLineArgs();
            if (commandLineArgs != null)
            {
                for (var i = 0; i < commandLineArgs.Length; i++)
                {
                    var arg = commandLineArgs[i];

                    // "-t <type>" chooses the role; the value is parsed case-insensitively, so "-t
                    // server" selects Server. A trailing "-t" with no value makes the index throw,
                    // and an unknown name makes Enum.Parse throw.
                    if (arg == "-t")
                    {
                        _connectLocally = true;

                        var clientType = (BuildToolConsts.ClientType)Enum.Parse(typeof(BuildToolConsts.ClientType), commandLineArgs[i + 1], true);
                        SetClientType(clientType);
                    }
                }
            }

            // The tutorial always hosts. Otherwise the client joins only when a meta-server login
            // exists and the game server configuration is not in dev mode; with neither, no role
            // starts from this block.
            if (TutorialFlowManager.IsTutorialActive)
            {
                Host();
            }
            else if (MetaServerWrapper.LoginResponse != null && !StaticConfigurationManager.GameServerConfiguration.DevMode)
            {
                if (_connectLocally)
                {
                    JoinLocal();
                }
                else
                {
                    JoinAws();
                }
            }
        }

        /// <summary>
        /// Builds the configuration from the settings data and constructs the logging service with
        /// the logging and build sections; the instance is not stored here.
        /// </summary>
        private void InitLoggingService()
        {
            var configurationManager = new ConfigurationManager(ConfigurationSettings.Instance.Data);
            var loggingConfiguration = configurationManager.GetConfiguration<InfraLoggingConfiguration>();
            var buildConfiguration = configurationManager.GetConfiguration<BuildConfiguration>();
            new InfraLoggingService(loggingConfiguration, buildConfiguration);
        }

        /// <summary>
        /// Maps a ClientType to the method that starts that role; Host waits for the meta-server
        /// login when none exists yet.
        /// </summary>
        private void SetClientType(BuildToolConsts.ClientType clientType)
        {
            switch (clientType)
            {
                case BuildToolConsts.ClientType.Server:
                    Server();
                    break;
                case BuildToolConsts.ClientType.Host:
                    // The preloader's login answers after this scene loads; the local player logs in with its session.
                    if (MetaServerWrapper.LoginResponse != null) Host(); else MetaServerWrapper.LoggedIn += HostOnLoggedIn;
                    break;
                case BuildToolConsts.ClientType.Local:
                    JoinLocal();
                    break;
                case BuildToolConsts.ClientType.Remote:
                    JoinAws();
                    break;
            }
        }

        /// <summary>
        /// Unsubscribes before hosting, so a later login event cannot start a second host.
        /// </summary>
        private void HostOnLoggedIn(LoginResponse loginResponse)
        {
            MetaServerWrapper.LoggedIn -= HostOnLoggedIn;
            Host();
        }

        /// <summary>
        /// The tutorial skips the meta server and starts listening at once; otherwise listening
        /// waits for the meta server's ServerStarted response.
        /// </summary>
        private void InitServer()
        {
            if (TutorialFlowManager.IsTutorialActive)
            {
                OnServerStartComplete();
                return;
            }
            InternalMetaServerWrapper.ServerStarted(OnServerStartedCallback);
        }

        /// <summary>
        /// A failed transport or a failed response quits the application. On success it applies
        /// server parameters and score modifiers and sets the clock from the response timestamp. It
        /// then starts listening, after loading the response's asset version when assets load
        /// remotely.
        /// </summary>
        private void OnServerStartedCallback(Response<ServerStartedResponse> response)
        {
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                Debug.LogErrorFormat("Server Start request has failed!\n{0}\n{1}",
                    response.ServerResponse.ResponseStatus, response.ServerResponse.ErrorMessage);
                Application.Quit();
                return;
            }

            GlobalConfigManager.instance.UpdateConfig(response.ResponseData.ServerParams);
            ScoreManager.UpdateScoreModifiers(response.ResponseData.ServerParams);

            var unixTimestamp = response.ResponseData.Timestamp;
            var date = DateTimeUtil.FromUnixTimestamp(unixTimestamp);
            DateTimeUtil.SetUnixDateTime(date);

            if (StaticConfigurationManager.SharedConfiguration.LoadAssetsRemotely)
            {
                // Listening starts only when this promise resolves, so a rejected version load
                // leaves the server never listening.
                GameResourceSerializationManager.LoadVersion(response.ResponseData.Version, 10)
                    .Then(() => { OnServerStartComplete(); });
            }
            else
            {
                OnServerStartComplete();
            }
        }

        /// <summary>
        /// Reverses the dontListen set in OnStartServer and opens the listener on networkPort, then
        /// announces ServerStarted.
        /// </summary>
        private void OnServerStartComplete()
        {
            Debug.Log("Server started, listening to connections.");

            NetworkServer.dontListen = false;
            NetworkServer.Listen(networkPort);

            ServerStarted.SafeInvoke();
        }

        /// <summary>
        /// Sets the reason handled at the next client disconnect; for example, ShouldReconnect
        /// makes OnClientDisconnect rejoin.
        /// </summary>
        public void SetDefaultForcedDisconnectionType(ForcedDisconnectionType forcedDisconnectionType)
        {
            _forcedDisconnectionType = forcedDisconnectionType;
        }

        /// <summary>
        /// Does nothing unless this is a connected client. Otherwise it records the reason, drops
        /// the connection and shows the popup for that reason.
        /// </summary>
        public void HandleForcedDisconnectionClient(ForcedDisconnectionType forcedDisconnectionType)
        {
            if (!IsClient || !_client.isConnected) { return; }

            _forcedDisconnectionType = forcedDisconnectionType;

            _client.Disconnect();
            HandleForcedDisconnection();
        }

        /// <summary>
        /// Starts a server and listens at once, skipping the meta server and asset loading;
        /// isClient only sets the flag and starts no client.
        /// </summary>
        public void SimpleServer(bool isClient = false)
        {
            IsClient = isClient;
            IsServer = true;
            StartServer();

            OnServerStartComplete();
        }

        /// <summary>
        /// Sets the tutorial phases and flag before Host, so that InitServer takes the tutorial
        /// path and listens without the meta server.
        /// </summary>
        public void Tutorial()
        {
            TutorialFlowManager.InitializeTutorialPhases(LobbyTutorialPhase.New, GameTutorialPhase.New);
            TutorialFlowManager.SetTutorial(true, true);

            Host();
        }

        /// <summary>
        /// StartHost runs OnStartServer, which disables listening, and creates the local client;
        /// InitServer then opens the listener once the server start path finishes.
        /// </summary>
        public void Host()
        {
            IsClient = true;
            IsServer = true;
            GameSessionId = GameLiftGameSessionDevKey;
            _connectionType = ConnectionType.Local;
            _client = StartHost();

            if (MonoSingleton<GameUIManager>.instance != null)
            {
                MonoSingleton<GameUIManager>.instance.HideNetworkUi();
            }
            InitServer();
        }

        /// <summary>
        /// Uses GameliftPort when it is set, hides the network UI, starts the server start path and
        /// destroys the armory UI object when one exists.
        /// </summary>
        public void Server()
        {
            IsClient = false;
            IsServer = true;
            if(GameliftPort != 0)
            {
                networkPort = GameliftPort;
            }

            StartServer();

            if (MonoSingleton<GameUIManager>.instance != null)
            {
                MonoSingleton<GameUIManager>.instance.HideNetworkUi();
            }

            InitServer();

            if (MonoSingleton<ArmoryUiManager>.instance != null)
            {
                Destroy(MonoSingleton<ArmoryUiManager>.instance.gameObject);
            }
        }

        /// <summary>
        /// Always connects to localhost on the current networkPort; the connection timeout starts
        /// from OnStartClient.
        /// </summary>
        public void JoinLocal()
        {
            IsServer = false;
            IsClient = true;
            GameSessionId = GameLiftGameSessionDevKey;
            _connectionType = ConnectionType.Local;
            networkAddress = "localhost";
            _client = StartClient();

            if (MonoSingleton<GameUIManager>.instance != null)
            {
                MonoSingleton<GameUIManager>.instance.HideNetworkUi();
            }
        }

        /// <summary>
        /// Address precedence is the QA flag, then the dev flag, then the values stored by
        /// ConnectToGameServer. The two flag branches keep the current port, while the default
        /// branch keeps the GameSessionId stored with those values.
        /// </summary>
        public void JoinAws()
        {
            IsServer = false;
            IsClient = true;
            _connectionType = ConnectionType.Remote;
            if (StaticConfigurationManager.ClientConfiguration.UseQaServer)
            {
                GameSessionId = GameLiftGameSessionDevKey;
                networkAddress = _serverUrls[RemoteServerUrls.QAServer];
            }
            else if (StaticConfigurationManager.ClientConfiguration.UseDevServer)
            {
                GameSessionId = GameLiftGameSessionDevKey;
                networkAddress = _serverUrls[RemoteServerUrls.DevServer];
            }
            else
            {
                networkAddress = _serverUrl;
                networkPort = _port;
            }

            Debug.Log("Connecting to " + networkAddress + ":" + networkPort); 
            _client = StartClient();
            
            if (MonoSingleton<GameUIManager>.instance != null)
            {
                MonoSingleton<GameUIManager>.instance.HideNetworkUi();
            }
        }

        /// <summary>
        /// Every client start, reconnects included, starts a fresh timeout coroutine.
        /// </summary>
        public override void OnStartClient(NetworkClient client)
        {
            base.OnStartClient(client);

            _connectionTimeoutCoroutine = StartCoroutine(ConnectTimeout());
        }

        /// <summary>
        /// Clears its handle before checking so a later stop call skips a finished coroutine. It
        /// reports a Timeout only if the client is still not connected; OnClientConnect normally
        /// stops it before then.
        /// </summary>
        private IEnumerator ConnectTimeout()
        {
            yield return new WaitForSeconds(_clientConnectionTimeout);

            _connectionTimeoutCoroutine = null;

            if (_client.isConnected) { yield break; }

            _forcedDisconnectionType = ForcedDisconnectionType.Timeout;

            HandleForcedDisconnection();
        }

        /// <summary>
        /// Lets the local player's client controller run its forced disconnect, passing true,
        /// before the application exits.
        /// </summary>
        private void OnApplicationQuit()
        {
            if (PlayerControllerClient.Me != null)
            {
                PlayerControllerClient.Me.ForceClientDisconnect(true);
            }
        }

        #region Client

        /// <summary>
        /// Stops the timeout and registers both client handlers before base.OnClientConnect, so the
        /// handlers are in place when the server answers the ready request with a handshake.
        /// </summary>
        public override void OnClientConnect(NetworkConnection conn)
        {
            TryStopConnectionTimeoutCoroutine();
            conn.RegisterHandler(HandshakeMessageId, OnClientHandshakeBegin);
            conn.RegisterHandler(ForceDisconnectionMessageId, OnClientForceDisconnect);

            base.OnClientConnect(conn);

            if (PopupManager.instance != null)
            {
                PopupManager.instance.Close();
            }
        }

        /// <summary>
        /// A message that cannot be read is treated as WrongCredentials, so the client still
        /// disconnects and shows a popup.
        /// </summary>
        private void OnClientForceDisconnect(NetworkMessage netMsg)
        {
            ForcedDisconnectionType forcedDisconnectionType;

            try
            {
                var message = netMsg.ReadMessage<ForceDisconnectionMessage>();
                forcedDisconnectionType = message.forcedDisconnectionType;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Failed to read forced disconnection message: {0}", e);
                forcedDisconnectionType = ForcedDisconnectionType.WrongCredentials;
            }

            HandleForcedDisconnectionClient(forcedDisconnectionType);
        }

        /// <summary>
        /// Null or already-closed connections are ignored. Connections that are not ready are
        /// dropped at once; ready ones are sent the reason first and dropped after the delay.
        /// </summary>
        public void DisconnectClient(NetworkConnection connection, ForcedDisconnectionType disconnectionType)
        {
            if (connection == null || !connection.isConnected) { return; }

            if (!connection.isReady)
            {
                connection.Disconnect();
                return;
            }

            connection.SendByChannel(ForceDisconnectionMessageId, new ForceDisconnectionMessage(disconnectionType), ReliableFragmentedSequencedChannel);
            StartCoroutine(DelayedClientDisconnect(connection));
        }

        /// <summary>
        /// The "!this" check stops the coroutine if the manager itself was destroyed during the
        /// wait.
        /// </summary>
        private IEnumerator DelayedClientDisconnect(NetworkConnection connection)
        {
            yield return new WaitForSeconds(DELAYED_CLIENT_DISCONNECT_TIME);

            if (!this || connection == null || !connection.isConnected) { yield break; }

            connection.Disconnect();
        }

        /// <summary>
        /// Removes the handler first so a repeated handshake message is ignored. A pure client
        /// loading remote assets loads the server's version before replying, and if that load
        /// rejects it never replies, so the server keeps it not ready. A host, or a client using
        /// local assets, replies at once without reading the version.
        /// </summary>
        private void OnClientHandshakeBegin(NetworkMessage netMsg)
        {
            var client = netMsg.conn;

            client.UnregisterHandler(HandshakeMessageId);

            if (StaticConfigurationManager.SharedConfiguration.LoadAssetsRemotely && !IsServer)
            {
                var message = netMsg.ReadMessage<HandshakeMessage>();
                var version = message.Version;

                GameResourceSerializationManager.LoadVersion(version, 10).Then(() =>
                {
                    _client.connection.SendByChannel(HandshakeMessageId, new EmptyMessage(), ReliableFragmentedSequencedChannel);
                });
            }
            else
            {
                client.SendByChannel(HandshakeMessageId, new EmptyMessage(), ReliableFragmentedSequencedChannel);
            }
        }

        /// <summary>
        /// The order is: base handling, stop the timeout, notify, rejoin on ShouldReconnect, then
        /// the popup. The popup step still runs after a rejoin, and ShouldReconnect is not
        /// NormalDisconnection, so a popup is shown too.
        /// </summary>
        public override void OnClientDisconnect(NetworkConnection conn)
        {
            base.OnClientDisconnect(conn);
            Debug.Log("Disconnected from game server");
            TryStopConnectionTimeoutCoroutine();

            ClientDisconnectedFromServer.SafeInvoke();

            if (_forcedDisconnectionType == ForcedDisconnectionType.ShouldReconnect)
            {
                Reconnect();
            }

            HandleForcedDisconnection();
        }

        private void TryStopConnectionTimeoutCoroutine()
        {
            if (_connectionTimeoutCoroutine == null) { return; }

            StopCoroutine(_connectionTimeoutCoroutine);
            _connectionTimeoutCoroutine = null;
        }

        /// <summary>
        /// Repeats the last join method, which reads the configuration and stored parameters again.
        /// </summary>
        private void Reconnect()
        {
            Debug.LogWarning("Got disconnected, attemping to reconnect...");
            switch (_connectionType)
            {
                case ConnectionType.Local:
                    JoinLocal();
                    break;
                case ConnectionType.Remote:
                    JoinAws();
                    break;
                default:
                    // Reached only if _connectionType holds a value outside the two declared
                    // members.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The popup can only be closed by confirming it. Confirming raises
        /// ClientDisconnectedForcefully, adds the new-version popup for WrongVersion, and returns
        /// to the preloader scene when the client is no longer connected.
        /// </summary>
        private void HandleForcedDisconnection()
        {
            if (_forcedDisconnectionType == ForcedDisconnectionType.NormalDisconnection) { return; }

            var popupManager = MonoSingleton<PopupManager>.instance;
            var popup = new ConnectionLostPopupRequest(
                PopupButtonType.Confirm,
                _forcedDisconnectionType
            );

            popup.HasCloseButton = false;
            popup.BodyClickCloses = false;
            popup.ConfirmClickedCallback = basePopupRequest =>
            {
                // When popup gets confirmed, main client will restart the game.
                ClientDisconnectedForcefully.SafeInvoke(_forcedDisconnectionType);

                if (_forcedDisconnectionType == ForcedDisconnectionType.WrongVersion)
                {
                    PopupUtils.ShowNewGameVersionPopup();
                }
                
                if (!_client.isConnected)
                {
                    Scenes.ReturnToPeloaderScene();
                }
            };

            popupManager.ShowPopup(popup);
        }
        #endregion

        #region Server

        /// <summary>
        /// Keeps the listener closed until OnServerStartComplete and registers the handshake and
        /// controller-spawned handlers. It also hooks the login counter.
        /// </summary>
        public override void OnStartServer()
        {
            base.OnStartServer();

            NetworkServer.dontListen = true;
            IsServer = true;

            PlayerControllerServer.PlayerLoggedIn += OnPlayerLoggedIn;

            NetworkServer.RegisterHandler(HandshakeMessageId, OnServerCompleteHandshake);
            NetworkServer.RegisterHandler((short)GameNetworkMessageType.ClientControllerSpawned, OnServerClientControllerSpawned);
        }

        /// <summary>
        /// Each login adds one; CleanupPlayerController subtracts one only for controllers still
        /// logged in.
        /// </summary>
        private void OnPlayerLoggedIn(Player.Controller.PlayerControllerServer playerControllerServer)
        {
            ConnectedPlayerAmount += 1;

            Debug.LogFormat("Player {0} logged in, total: {1}", 
                playerControllerServer.IsBot ? "(BOT)" : string.Empty,
                ConnectedPlayerAmount);
        }

        /// <summary>
        /// False for null, for connections with no entry, and for connections whose handshake has
        /// not completed.
        /// </summary>
        private bool IsHandshakeComplete(NetworkConnection conn)
        {
            return conn != null && _connectionHandshakes.ContainsKey(conn) && _connectionHandshakes[conn].DidComplete;
        }

        /// <summary>
        /// Dictionary.Add throws if the same connection is registered twice.
        /// </summary>
        public override void OnServerConnect(NetworkConnection newConnection)
        {
            base.OnServerConnect(newConnection);
            Debug.LogFormat("New connection made ({0})", newConnection.connectionId);

            _connectionHandshakes.Add(newConnection, new HandshakeData());
        }

        /// <summary>
        /// A ready request before the handshake is refused: the connection is set not ready and
        /// sent the current resource version. Once the handshake completes,
        /// OnServerCompleteHandshake sets it ready itself, and later ready requests go through the
        /// base handling.
        /// </summary>
        public override void OnServerReady(NetworkConnection conn)
        {
            if (IsHandshakeComplete(conn))
            {
                base.OnServerReady(conn);
            }
            else
            {
                NetworkServer.SetClientNotReady(conn);

                conn.SendByChannel(HandshakeMessageId, new HandshakeMessage(GameResourceSerializationManager.CurrentVersion), ReliableFragmentedSequencedChannel);
            }
        }

        /// <summary>
        /// A second completion is logged and ignored. The first spawns playerPrefab as controller 0
        /// for the connection and then marks it ready so spawned objects are sent.
        /// </summary>
        private void OnServerCompleteHandshake(NetworkMessage netMsg)
        {
            var client = netMsg.conn;

            if (IsHandshakeComplete(client))
            {
                Debug.LogError("Tried completing handshake twice for connection!");
                return;
            }
            _connectionHandshakes[client].DidComplete = true;

            var player = Instantiate(playerPrefab);
            NetworkServer.AddPlayerForConnection(client, player, 0);
            NetworkServer.SetClientReady(client);
        }

        /// <summary>
        /// The client's own controller has spawned on it, so the connection's server controller
        /// finishes its login (or its reconnection).
        /// </summary>
        private void OnServerClientControllerSpawned(NetworkMessage netMsg)
        {
            // Takes the first of the connection's player controllers that has a
            // PlayerControllerServer; if none has one, nothing happens.
            PlayerControllerServer controller = netMsg.conn.playerControllers
                .Select(playerController => playerController.gameObject.GetComponent<PlayerControllerServer>())
                .FirstOrDefault(playerController => playerController != null);
            if (controller != null)
            {
                controller.FinalizeClientLogin();
            }
        }

        /// <summary>
        /// The handshake entry is removed first. With no owned objects, only the base handling
        /// runs. Otherwise each owned PlayerProxy's controller is handled: human players are
        /// cleaned up, while bot-run controllers are detached from the connection so the base
        /// handling does not destroy them. The meta server is then told about logged-in non-bot
        /// players.
        /// </summary>
        public override void OnServerDisconnect(NetworkConnection conn)
        {
            if (conn != null)
            {
                _connectionHandshakes.Remove(conn);
            }

            if (conn == null || conn.clientOwnedObjects == null || conn.clientOwnedObjects.Count == 0)
            {
                base.OnServerDisconnect(conn);
                return;
            }

            Debug.Log(string.Format("Detected player disconnect: Destroying objects ({0}).", conn.clientOwnedObjects.Count));

            // Copied because the bot branch removes entries from conn.clientOwnedObjects while the
            // loop runs.
            var clientOwnedObjects = conn.clientOwnedObjects.ToList();

            foreach (var netInstanceId in clientOwnedObjects)
            {
                var localObject = NetworkServer.FindLocalObject(netInstanceId);
                if (localObject == null)
                {
                    Debug.LogWarning("Tried to destroy player object, but can't find it!");
                    continue;
                }

                var playerController = localObject.GetComponent<PlayerProxy>();
                if (playerController == null)
                {
                    Debug.LogWarning("Tried to destroy player controller server, but can't find it!");
                    continue;
                }

                if (playerController.ServerController == null) { continue; }

                if (playerController.ServerController.IsSimulatingDisconnection)
                {
                    Debug.Log("Simulating reconnection for player, delaying disconnection...");
                    // The return skips the remaining objects and the base disconnect now; the
                    // coroutine runs the base disconnect after 6 seconds.
                    StartCoroutine(DelayedDisconnectSimulation(conn, 6));
                    return;
                }

                StartPlayerDisconnection.SafeInvoke(playerController.ServerController);
                if (playerController.ServerController != null && !playerController.ServerController.IsBot)
                {
                    CleanupPlayerController(playerController.ServerController);
                }
                else if (playerController.ServerController != null)
                {
                    // A bot took the controller over: it is no longer this connection's to destroy.
                    conn.playerControllers.RemoveAll(player => player.gameObject == playerController.ServerController.gameObject);
                    conn.clientOwnedObjects.Remove(playerController.ServerController.netId);
                }
                CleanupGameliftSession(playerController.ServerController);
            }

            base.OnServerDisconnect(conn);
        }

        /// <summary>
        /// Calls only the base disconnect, so the handshake removal and per-object cleanup above
        /// are not repeated.
        /// </summary>
        private IEnumerator DelayedDisconnectSimulation(NetworkConnection conn, int delay)
        {
            yield return new WaitForSeconds(delay);
            base.OnServerDisconnect(conn);
        }

        #endregion

        /// <summary>
        /// Network timing uses the fixed physics step as its delta.
        /// </summary>
        public static float NetworkDeltaTime { get { return Time.fixedDeltaTime; } }

        #region Cleanup

        /// <summary>
        /// Destroys the controller's object if it still exists. Only logged-in controllers are then
        /// disconnected, subtracted from the count, unregistered by session token and reported
        /// through EndPlayerDisconnection.
        /// </summary>
        public void CleanupPlayerController(PlayerControllerServer playerController)
        {
            if (playerController == null)
            {
                Debug.LogWarning("Tried to CleanupPlayerController but PlayerControllerServer is null.");
                return;
            }

            Debug.LogFormat("Cleaning player controller for {0}", playerController.PlayerName);

            if (playerController.gameObject)
            {
                NetworkServer.Destroy(playerController.gameObject);
            }

            if (!playerController.IsLoggedIn) { return; }
            playerController.Disconnect();
            ConnectedPlayerAmount -= 1;
            ServerPlayerManager.UnregisterPlayer(playerController.SessionToken);

            EndPlayerDisconnection.SafeInvoke(playerController);
        }

        /// <summary>
        /// Skips null controllers, bots and controllers not logged in. For the rest it tells the
        /// meta server the player left, and ends the GameLift player session only when GameLift is
        /// enabled.
        /// </summary>
        private void CleanupGameliftSession(PlayerControllerServer playerController)
        {
            if (playerController == null) { return; }

            if (playerController != null && !playerController.IsBot && playerController.IsLoggedIn)
            {
                // Let the meta server know the logged in player left the game
                InternalMetaServerWrapper.PlayerLeft(playerController, OnPlayerLeft);

                if (StaticConfigurationManager.SharedConfiguration.GameLiftEnabled)
                {
                    GameLiftManager.EndPlayerSession(playerController.GameLiftPlayerSession);
                }
            }
        }

        #endregion

        #region WhenPlayerLogin

        /// <summary>
        /// Fed by OnPlayerLeft, the callback passed with each PlayerLeft request; every pending
        /// WhenPlayerLeft handler receives each response.
        /// </summary>
        private event Action<Response<PlayerLeftResponse>> InternalPlayerLeft;

        private void OnPlayerLeft(Response<PlayerLeftResponse> response)
        {
            InternalPlayerLeft.SafeInvoke(response);
        }

        /// <summary>
        /// Example: waits for players A and B are pending and B's response arrives. A's handler
        /// unsubscribes, sees the mismatch and subscribes again, while B's handler resolves. The
        /// handler added during the call is not run again for that same response, because a
        /// delegate's invocation list is fixed when it is invoked. If no matching response arrives,
        /// the promise never settles.
        /// </summary>
        public IPromise<PlayerLeftResponse> WhenPlayerLeft(string playerId)
        {
            var promise = new Promise<PlayerLeftResponse>();

            Action<Response<PlayerLeftResponse>> action = null;
            // The handler unsubscribes itself on the first PlayerLeft response. A response for a
            // different player subscribes it again, so this promise waits for the matching one.
            // A bad response settles every pending call.
            action = playerLeftResponse =>
            {
                InternalPlayerLeft -= action;

                if (!playerLeftResponse.IsOk || !playerLeftResponse.ResponseData.IsOk)
                {
                    var message = string.Format("Received bad PlayerLeftResponse {0} {1}",
                        playerLeftResponse.ServerResponse.ResponseStatus,
                        playerLeftResponse.ServerResponse.ErrorMessage);
                    promise.Reject(new Exception(message));
                }
                else if (playerLeftResponse.ResponseData.PlayerId != playerId)
                {
                    var message = string.Format("Received PlayerId: {0}, Expected: {1}",
                        playerLeftResponse.ResponseData.PlayerId,
                        playerId);
                    Debug.Log(message);
                    InternalPlayerLeft += action;
                }
                else
                {
                    promise.Resolve(playerLeftResponse.ResponseData);
                }
            };

            InternalPlayerLeft += action;

            return promise;
        }
        #endregion

        /// <summary>
        /// Stores the game-server parameters in static fields, then loads or reloads the game
        /// scene, whose manager reads them in JoinAws.
        /// </summary>
        public static void ConnectToGameServer(string serverUrl, int port, string gameSessionId, string playerSessionId)
        {
            SetGameServerParameters(serverUrl, port, gameSessionId, playerSessionId);
            Scenes.LoadOrReloadGameScene();
        }

        private static void SetGameServerParameters(string serverUrl, int port, string gameSessionId, string playerSessionId)
        {
            GameSessionId = gameSessionId;
            PlayerSessionId = playerSessionId;
            _serverUrl = serverUrl;
            _port = port;
        }

        private enum ConnectionType
        {
            Local,
            Remote
        }

        public enum RemoteServerUrls{            DevServer,            QAServer}
    }
}
