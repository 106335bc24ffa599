/*
 * Handles a player's login on the game server. The client's login or data-update command arrives,
 * and the session token and GameLift player session are checked. The player is then validated
 * through the internal meta-server or, in dev mode or during the tutorial, with locally built
 * data. A successful first login either hands an existing server controller with the same session
 * token to this connection, or has the PlayerProxy create a new controller and pass it the login
 * data. Bots enter the same response path through BotLogin, and the last members register the two
 * commands and serialize their arguments.
 */
using UnityEngine;
using UnityEngine.Networking;
using RSG;

using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;
using Assets.Scripts.Managers;
using Assets.Scripts.Units.Network;
using Assets.Scripts.Tutorial;
using MideRel.ServerComms.GameServerComms;

namespace Assets.Scripts.Player.Controller
{
    [RequireComponent(typeof(PlayerProxy))]
    public class LoginController : NetworkBehaviour
    {
        private PlayerProxy _playerProxy;
        /// <summary>
        /// Set only by CmdLogin and read when a new controller is logged in; a data update leaves
        /// the values from the first login in place.
        /// </summary>
        private string _clientApplicationPlatform;
        private string _clientGameVersion;

        /// <summary>
        /// Login fills these only after the GameLift session is accepted, and the response handlers
        /// read them later; BotLogin sets only SessionToken.
        /// </summary>
        public string ClientSessionId { get; private set; }
        public string SessionToken { get; private set; }
        public string GameLiftPlayerSession { get; private set; }

        private void Awake()
        {
            // RequireComponent on the class keeps a PlayerProxy on this object, so this lookup
            // finds one; every controller step later goes through it.
            _playerProxy = GetComponent<PlayerProxy>();
        }

        /// <summary>
        /// First login: version and platform are stored before Login because the response handler,
        /// which may run later, passes them on to the controller.
        /// </summary>
        [Command(channel = 4)]
        public void CmdLogin(string sessionToken, string gameSessionId, string playerSessionId, string clientSessionId, string clientGameVersion, string clientApplicationPlatform)
        {
            _clientGameVersion = clientGameVersion;
            _clientApplicationPlatform = clientApplicationPlatform;
            Login(sessionToken, gameSessionId, playerSessionId, clientSessionId);
        }

        /// <summary>
        /// Same checks as CmdLogin, but the result goes to OnInternalReloginResponse, which
        /// refreshes the controller already in place instead of creating one.
        /// </summary>
        [Command(channel = 4)]
        public void CmdUpdatePlayerData(string sessionToken, string gameSessionId, string playerSessionId, string clientSessionId)
        {
            Login(sessionToken, gameSessionId, playerSessionId, clientSessionId, true);
        }

        [Server]
        private void Login(string sessionToken, string gameSessionId, string playerSessionId, string clientSessionId, bool relogin = false)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Player.Controller.LoginController::Login(System.String,System.String,System.String,System.String,System.Boolean)' called on client");
                return;
            }

            // A null or empty token is refused first, since the token later keys the lookup of an
            // existing controller and serves as the player id in the local response.
            if (string.IsNullOrEmpty(sessionToken))
            {
                Debug.LogWarning("Player attempted to log in with null or empty sessionToken.");
                WelrenexNetworkManager.Instance.DisconnectClient(connectionToClient, ForcedDisconnectionType.WrongCredentials);
                return;
            }
            
            Debug.Log($"Received player login request: Connection: {connectionToClient.connectionId} (GameSession: {gameSessionId}, PlayerSession: {playerSessionId}) " + (relogin ? "updated data" : "connected."));

            // The player session must be accepted before any identity field is stored; a rejected
            // id disconnects with the same WrongCredentials reason as a bad token.
            if (!GameLiftManager.TryAcceptPlayerSession(playerSessionId))
            {
                Debug.LogWarning("Player attempted to log in with an invalid player session ID.");
                WelrenexNetworkManager.Instance.DisconnectClient(connectionToClient, ForcedDisconnectionType.WrongCredentials);
                return;
            }
            
            Debug.Log($"Player  Connection: {connectionToClient.connectionId} (GameSession: {gameSessionId}, PlayerSession: {playerSessionId}) " + (relogin ? "updated data" : "connected."));

            ClientSessionId = clientSessionId;
            SessionToken = sessionToken;
            GameLiftPlayerSession = playerSessionId;
            // The meta-server callback can run after this call returns, which is why both handlers
            // recheck that this object still exists.
            if (!StaticConfigurationManager.GameServerConfiguration.DevMode && !TutorialFlowManager.IsTutorialActive)
            {
                // If a player connects in the middle of the tutorial, we want to treat them as a dev player instead of poking the meta-server.
                if (relogin)
                {
                    InternalMetaServerWrapper.InternalLogin(sessionToken, gameSessionId, playerSessionId, OnInternalReloginResponse, true);
                }
                else
                {
                    InternalMetaServerWrapper.InternalLogin(sessionToken, gameSessionId, playerSessionId, OnInternalLoginResponse);
                }
            }
            else
            {
                // In DevMode we want to skip the lookups required to fetch user info. This is fake user info to allow us to quickly test server functionality.
                ServerResponse response = new ServerResponse(default(long), ResponseStatusType.Ok, string.Empty, string.Empty, 0);
                // Shaped like a meta-server reply so the normal handler runs unchanged.
                // Random.Range with ints excludes the upper bound, so names run from
                // OfflinePlayer100 to OfflinePlayer998; a tutorial player gets a single space as
                // name.
                InternalLoginResponse loginResponse = new InternalLoginResponse
                {
                    Name = !TutorialFlowManager.IsTutorialActive ? "OfflinePlayer" + Random.Range(100, 999) : " ",
                    PlayerId = sessionToken,
                    PlayerData = new PlayerData { Rank = 1 },
                    Items = PlayerMetaStateClientManager.ClientInstance == null ? null : PlayerMetaStateClientManager.ClientInstance.ArmoryItems.ToArray()
                };

                OnInternalLoginResponse(new Response<InternalLoginResponse>(response, loginResponse));
            }
        }

        /// <summary>
        /// Logs in a bot with no credential or meta-server check. When it takes over a human
        /// player, that player's session token is stored, so the handler's lookup by token can
        /// match the human's controller. The player id still comes from the sessionToken argument,
        /// and Rank is a random int from 1 to 19.
        /// </summary>
        public void BotLogin(string name, string sessionToken, PlayerControllerServer humanPlayerTakeover = null)
        {
            SessionToken = humanPlayerTakeover != null ? humanPlayerTakeover.SessionToken : sessionToken;
            ServerResponse response = new ServerResponse(default(long), ResponseStatusType.Ok, string.Empty, string.Empty, 0);
            InternalLoginResponse loginResponse = new InternalLoginResponse
            {
                Name = name,
                StatusCode = StatusCodeType.Ok,
                PlayerId = sessionToken,
                PlayerData = new PlayerData { Rank = UnityEngine.Random.Range(1, 20) }
            };
            OnInternalLoginResponse(new Response<InternalLoginResponse>(response, loginResponse));
        }

        private void OnInternalLoginResponse(Response<InternalLoginResponse> response)
        {
            // Server may have disconnected the player and this function is being called after the fact (e.g. ban due to unauthorized game version)
            if (this == null || gameObject == null)
            {
                return;
            }

            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                Debug.LogWarning("Player internal login failed.");
                WelrenexNetworkManager.Instance.DisconnectClient(connectionToClient, ForcedDisconnectionType.WrongCredentials);
                return;
            }
            
            // A controller already registered under this token means a returning player. If it is
            // already this proxy's controller, nothing is left to do. Otherwise it is moved to
            // this connection and no new controller is made.
            PlayerControllerServer existingPlayerController = ServerPlayerManager.GetPlayerControllerBySessionToken(SessionToken);
            if (existingPlayerController != null)
            {
                if (existingPlayerController == _playerProxy.ServerController)
                {
                    Debug.LogFormat("Reconnection complete, connection: {0} id: {1}", connectionToClient.connectionId, existingPlayerController.PlayerId);
                    return;
                }
                
                ReconnectExistingPlayer(existingPlayerController);
                return;
            }

            // Reached only without a token match: a player id already registered under another
            // token is refused when the configuration asks for it, and only for a proxy with a
            // client connection.
            if (connectionToClient != null
                && StaticConfigurationManager.GameServerConfiguration.DisconnectDuplicateLogins
                && ServerPlayerManager.IsPlayerIdAlreadyRegistered(response.ResponseData.PlayerId))
            {
                Debug.LogFormat("Duplicate player ID, connection: {0} id: {1}", connectionToClient.connectionId, response.ResponseData.PlayerId);
                WelrenexNetworkManager.Instance.DisconnectClient(connectionToClient, ForcedDisconnectionType.WrongCredentials);
                return;
            }

            // The controller must exist before LoggedIn is called on it; the stored session fields
            // and the client version and platform are handed over here.
            _playerProxy.InstantiateController();
            _playerProxy.ServerController.LoggedIn(SessionToken, response.ResponseData, GameLiftPlayerSession, ClientSessionId, _clientGameVersion, _clientApplicationPlatform);

            Debug.Log($"Player (Name: {response.ResponseData.Name}) validated.");
        }

        /// <summary>
        /// Needs a controller created by an earlier successful login, since it calls DataUpdated on
        /// ServerController without creating one.
        /// </summary>
        public void OnInternalReloginResponse(Response<InternalLoginResponse> response)
        {
            // Server may have disconnected the player and this function is being called after the fact (e.g. ban due to unauthorized game version)
            if (this == null || gameObject == null)
            {
                return;
            }

            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                Debug.LogWarning("Player internal relogin failed.");
                WelrenexNetworkManager.Instance.DisconnectClient(connectionToClient, ForcedDisconnectionType.WrongCredentials);
                return;
            }

            _playerProxy.ServerController.DataUpdated(response.ResponseData);

            Debug.Log($"Player (Name: {response.ResponseData.Name}) validated.");
        }
        
        [Server]
        private void ReconnectExistingPlayer(PlayerControllerServer existingPlayerController)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Player.Controller.LoginController::ReconnectExistingPlayer(Assets.Scripts.Player.Controller.PlayerControllerServer)' called on client");
                return;
            }

            Debug.Log($"Player reconnected, attempting to return control.");
            // The old controller is flagged and its previous connection told it is reconnecting
            // before its client and server controllers are bound to this proxy, so the new
            // connection takes them over.
            existingPlayerController.FlagControllerForReconnection();
            // The connection the controller had (if it is still open) stops handling game messages.
            existingPlayerController.ClientController.CallTargetReconnecting(existingPlayerController.connectionToClient);
            _playerProxy.BindControllers(existingPlayerController.ClientController, existingPlayerController);
        }

        #region Code Generation

        /// <summary>
        /// Ids under which the two commands are registered and which are written into each outgoing
        /// command message; sender and registration read the same field.
        /// </summary>
        private static int kCmdCmdLogin = 383740167;
        private static int kCmdCmdUpdatePlayerData = 1157691248;

        /// <summary>
        /// A static constructor runs before the type is first used, so both command ids have
        /// handlers before any command for this behaviour is dispatched.
        /// </summary>
        static LoginController()
        {
            RegisterCommandDelegate(typeof(LoginController), kCmdCmdLogin, InvokeCmdCmdLogin);
            RegisterCommandDelegate(typeof(LoginController), kCmdCmdUpdatePlayerData, InvokeCmdCmdUpdatePlayerData);
            NetworkCRC.RegisterBehaviour("LoginController", 0);
        }

        /// <summary>
        /// Reads the six strings in the exact order CallCmdLogin writes them; changing either
        /// side's order would swap arguments such as the token and the session ids.
        /// </summary>
        protected static void InvokeCmdCmdLogin(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdLogin called on client.");
                return;
            }
            ((LoginController)obj).CmdLogin(reader.ReadString(), reader.ReadString(), reader.ReadString(), reader.ReadString(), reader.ReadString(), reader.ReadString());
        }

        protected static void InvokeCmdCmdUpdatePlayerData(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdUpdatePlayerData called on client.");
                return;
            }
            ((LoginController)obj).CmdUpdatePlayerData(reader.ReadString(), reader.ReadString(), reader.ReadString(), reader.ReadString());
        }

        public void CallCmdLogin(string sessionToken, string gameSessionId, string playerSessionId, string clientSessionId, string clientGameVersion, string clientApplicationPlatform)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdLogin called on server.");
                return;
            }
            // On a host the server is local, so the command runs directly with no serialization.
            if (isServer)
            {
                CmdLogin(sessionToken, gameSessionId, playerSessionId, clientSessionId, clientGameVersion, clientApplicationPlatform);
                return;
            }
            // Message layout: two short header values, the command id, this object's netId, then
            // the arguments, sent on channel 4 as the Command attribute declares.
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)kCmdCmdLogin);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(sessionToken);
            networkWriter.Write(gameSessionId);
            networkWriter.Write(playerSessionId);
            networkWriter.Write(clientSessionId);
            networkWriter.Write(clientGameVersion);
            networkWriter.Write(clientApplicationPlatform);
            SendCommandInternal(networkWriter, 4, "CmdLogin");
        }

        /// <summary>
        /// Same as CallCmdLogin with four arguments, which InvokeCmdCmdUpdatePlayerData reads back
        /// in this order.
        /// </summary>
        public void CallCmdUpdatePlayerData(string sessionToken, string gameSessionId, string playerSessionId, string clientSessionId)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdUpdatePlayerData called on server.");
                return;
            }
            if (isServer)
            {
                CmdUpdatePlayerData(sessionToken, gameSessionId, playerSessionId, clientSessionId);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)kCmdCmdUpdatePlayerData);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(sessionToken);
            networkWriter.Write(gameSessionId);
            networkWriter.Write(playerSessionId);
            networkWriter.Write(clientSessionId);
            SendCommandInternal(networkWriter, 4, "CmdUpdatePlayerData");
        }

        #endregion
    }
}
