/*
 * Ties a connection's player to its controller object and its network messages. On the local
 * client, OnStartLocalPlayer sends the login command through LoginController. On the server,
 * InstantiateController creates the controller object as a child, and BindControllers, on both
 * server and clients, links it back to this proxy and starts its nested behaviours. Commands leave
 * through the public CallCmd methods, which write a StartCommand header plus their arguments. The
 * server's static InvokeCmd method, found by the key registered in the static constructor, reads
 * them back in the same order. The private Cmd method then forwards to ServerController or a
 * manager.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Units;
using Assets.Scripts.Utils.Network;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Player.Controller
{
    /// <summary>
    /// The object the server spawns for each connection (and for each bot). It logs the player in,
    /// holds the player's controller object once login made one, and carries the player's commands
    /// to the server.
    /// </summary>
    [RequireComponent(typeof(LoginController))]
    public class PlayerProxy : NetworkBehaviour
    {
        /// <summary>
        /// The controller object is a second player object of the connection, after the proxy.
        /// </summary>
        private const short ControllerPlayerControllerId = 1;

        /// <summary>
        /// The prefab must carry PlayerControllerClient and PlayerControllerServer on its root,
        /// because BindControllers reads both and takes the server component's gameObject. Without
        /// the server component that access throws.
        /// </summary>
        [SerializeField, Tooltip("The player controller object made for this player at login")]
        private GameObject _controllerPrefab;

        /// <summary>
        /// Cached in Awake; RequireComponent ensures the component is present.
        /// </summary>
        private LoginController _loginController;

        /// <summary>
        /// Both stay null until BindControllers runs, so commands that forward to ServerController
        /// or ClientController need binding to have happened first.
        /// </summary>
        public PlayerControllerServer ServerController { get; private set; }
        public PlayerControllerClient ClientController { get; private set; }
        public Lazy<JoinSquadHandshakeProcess> JoinSquadHandshake { get; private set; }

        private void Awake()
        {
            _loginController = GetComponent<LoginController>();
            // The method group is the factory, so the component is looked up when Value is first
            // read, not at this point.
            JoinSquadHandshake = new Lazy<JoinSquadHandshakeProcess>(GetComponent<JoinSquadHandshakeProcess>);
        }

        /// <summary>
        /// The local player logs in with its meta-server session (a dev client without one with
        /// its client session id) and the game session matchmaking gave it.
        /// </summary>
        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();
            // The arguments, in order, are the session token, the game and player session ids, the
            // client session id, the game version as text and the platform.
            _loginController.CallCmdLogin(GetSessionToken(), WelrenexNetworkManager.GameSessionId, WelrenexNetworkManager.PlayerSessionId, ClientSessionManager.SessionId, StaticConfigurationManager.SharedConfiguration.GameVersion.ToString(), ClientSessionManager.ApplicationPlatform);
        }

        /// <summary>
        /// Asks the server to load this player's meta data again, after it changed on the meta server.
        /// </summary>
        [Client]
        public void UpdatePlayerData()
        {
            // Sends the same ids as login, without the version or platform.
            _loginController.CallCmdUpdatePlayerData(GetSessionToken(), WelrenexNetworkManager.GameSessionId, WelrenexNetworkManager.PlayerSessionId, ClientSessionManager.SessionId);
        }

        private static string GetSessionToken()
        {
            // With no stored login response the client session id is sent instead, so both
            // commands always send some token.
            return MetaServerWrapper.LoginResponse != null ? MetaServerWrapper.LoginResponse.SessionToken : ClientSessionManager.SessionId;
        }

        /// <summary>
        /// Server side, at a first login: makes the player's controller object under this proxy
        /// and spawns it for the player's connection (for nobody's, for a bot).
        /// </summary>
        [Server]
        public void InstantiateController()
        {
            // Created as a child of the proxy, so destroying the proxy also destroys it while it
            // stays parented here.
            GameObject controllerObject = Instantiate(_controllerPrefab, transform);
            BindControllers(controllerObject.GetComponent<PlayerControllerClient>(), controllerObject.GetComponent<PlayerControllerServer>());
            // A player with a connection receives the object through AddPlayerForConnection inside
            // BindControllers. Only a bot, which has no connection, is spawned here.
            if (connectionToClient == null)
            {
                NetworkServer.Spawn(controllerObject);
            }

            // The nested behaviours' server start callbacks are called by hand, after binding and
            // spawning, so they find the proxy and the controllers already set.
            foreach (INetworkBehaviour nestedObject in controllerObject.GetComponents<INetworkBehaviour>())
            {
                nestedObject.OnStartServer();
            }
        }

        /// <summary>
        /// Makes the controller object this proxy's: at login, when a player reconnects to the
        /// controller kept for them, when a bot takes over a human's controller, and on clients
        /// when they learn which proxy a controller belongs to.
        /// </summary>
        public void BindControllers(PlayerControllerClient clientController, PlayerControllerServer serverController)
        {
            ClientController = clientController;
            ServerController = serverController;
            GameObject controllerObject = serverController.gameObject;
            // Passing false keeps the object's local position, rotation and scale, so it sits at
            // the same offset under any proxy. On a rebind it simply moves to the new parent.
            controllerObject.transform.SetParent(transform, false);

            // Every controller component on the object gets the proxy, not just the two stored
            // above.
            foreach (BasePlayerController controller in controllerObject.GetComponents<BasePlayerController>())
            {
                controller.BindToProxy(this);
            }

            foreach (INestedProxyObject nestedObject in controllerObject.GetComponents<INestedProxyObject>())
            {
                nestedObject.BindToProxy(this);
            }

            // Only the server, and only for a proxy with a connection, adds the controller as a
            // player object; bots and clients skip this step.
            if (NetworkServer.active && connectionToClient != null)
            {
                NetworkServer.AddPlayerForConnection(connectionToClient, controllerObject, ControllerPlayerControllerId);
            }

            // A process with no running client stops here; a host continues, since it runs a
            // client too.
            if (!NetworkClient.active)
            {
                return;
            }

            foreach (INetworkBehaviour nestedObject in controllerObject.GetComponents<INetworkBehaviour>())
            {
                nestedObject.OnStartClient();
                // Only the owning client also gets the local-player callback; other clients treat
                // the object as remote.
                if (isLocalPlayer)
                {
                    nestedObject.OnStartLocalPlayer();
                }
            }
        }

        #region Commands

        /// <summary>
        /// Each command below runs on the server and forwards to the bound controller or a manager;
        /// the client side only sends the call.
        /// </summary>
        [Command(channel = 4)]
        private void CmdRequestUnitSpawn()
        {
            ServerController.UnitSelectionControllerServer.CmdRequestUnitSpawn();
        }

        [Command(channel = 4)]
        private void CmdChangeUnit()
        {
            ServerController.CmdChangeUnit();
        }

        [Command(channel = 4)]
        private void CmdForceKillMonsters()
        {
            ServerController.CmdForceKillMonsters();
        }

        [Command(channel = 4)]
        private void CmdForceKillDefensePoints()
        {
            ServerController.CmdForceKillDefensePoints();
        }

        /// <summary>
        /// Debug only: drops the connection while the server keeps the player, as a lost
        /// connection would, so that reconnection can be tried.
        /// </summary>
        [Command(channel = 4)]
        private void CmdSimulateDisconnection()
        {
            if (!StaticConfigurationManager.SharedConfiguration.DebugMode)
            {
                Debug.LogError("CmdSimulateDisconnection called on production!!!");
                return;
            }

            // The flag is set before Disconnect, so it is already true when the dropped connection
            // is handled.
            ServerController.IsSimulatingDisconnection = true;
            connectionToClient.Disconnect();
        }

        [Command(channel = 4)]
        private void CmdChangeTimeScale(float newTimeScale)
        {
            // The received value is passed straight to the server-side time scale utility.
            NetworkedTimeScaleUtility.Instance.SetServerTimeScale(newTimeScale);
        }

        [Command(channel = 4)]
        private void CmdSendSelection(UnitType selectedUnitType, byte[] abilities)
        {
            // The ability bytes pass through unchanged for UnitSelectionControllerServer to read.
            ServerController.UnitSelectionControllerServer.CmdSendSelection(selectedUnitType, abilities);
        }

        [Command(channel = 4)]
        private void CmdOverrideSelection(UnitType selectedUnitType, byte[] abilities)
        {
            ServerController.UnitSelectionControllerServer.CmdOverrideSelection(selectedUnitType, abilities);
        }

        /// <summary>
        /// Debug only: this player is made a monster at the next selection of monsters.
        /// </summary>
        [Command(channel = 4)]
        private void CmdSetMonsterOverride()
        {
            MonsterSpawnManager.Instance.MonsterOverride(ServerController);
        }

        [Command(channel = 4)]
        private void CmdParseEnterMountableUnitRequest(uint mountableUnitNetId)
        {
            // Mount requests go through ClientController's NetworkMountableUnitControls rather
            // than ServerController, and the id is the mountable unit's network id.
            ClientController.NetworkMountableUnitControls.EnterMountableUnitRequest(mountableUnitNetId);
        }

        [Command(channel = 4)]
        private void CmdParseLeaveMountableUnitRequest()
        {
            ClientController.NetworkMountableUnitControls.LeaveMountableUnitRequest();
        }

        [Command(channel = 4)]
        private void CmdTrySpectateArmyUnit(uint unitNetworkId)
        {
            ServerController.CmdTrySpectateArmyUnit(unitNetworkId);
        }

        /// <summary>
        /// The owner's death screen counts down to the respawn, unless the player is to stay out
        /// (showRespawn false).
        /// </summary>
        [TargetRpc(channel = 4)]
        private void TargetShowRespawn(NetworkConnection connection, bool showRespawn, float respawnTime)
        {
            if (showRespawn)
            {
                // CeilToInt rounds a fractional time up: 4.2 shows 5 and 5.0 shows 5, so the count
                // never starts below the real wait. With showRespawn false, nothing is shown or
                // hidden.
                GameUIManager.instance.ShowRespawn(Mathf.CeilToInt(respawnTime));
            }
        }

        #endregion

        #region Code Generation

        /// <summary>
        /// Each key identifies one message. The static constructor registers the invoke method
        /// under it, and the matching Call method writes it into the header, so sender and receiver
        /// must use the same value.
        /// </summary>
        private static int kCmdCmdRequestUnitSpawn = 40350456;
        private static int kCmdCmdChangeUnit = 366182551;
        private static int kCmdCmdForceKillMonsters = 57263165;
        private static int kCmdCmdForceKillDefensePoints = -899177308;
        private static int kCmdCmdSimulateDisconnection = -1381734833;
        private static int kCmdCmdChangeTimeScale = 989446833;
        private static int kCmdCmdSendSelection = -334561847;
        private static int kCmdCmdOverrideSelection = 33967194;
        private static int kCmdCmdSetMonsterOverride = -709568647;
        private static int kCmdCmdParseEnterMountableUnitRequest = -1799085275;
        private static int kCmdCmdParseLeaveMountableUnitRequest = -1081734220;
        private static int kCmdCmdTrySpectateArmyUnit = 491524038;
        private static int kTargetRpcTargetShowRespawn = -1459626961;

        /// <summary>
        /// Runs once per type, before any instance exists, so every incoming command and the target
        /// RPC already have a handler. NetworkCRC.RegisterBehaviour also registers this class by
        /// name.
        /// </summary>
        static PlayerProxy()
        {
            RegisterCommandDelegate(typeof(PlayerProxy), kCmdCmdRequestUnitSpawn, InvokeCmdCmdRequestUnitSpawn);
            RegisterCommandDelegate(typeof(PlayerProxy), kCmdCmdChangeUnit, InvokeCmdCmdChangeUnit);
            RegisterCommandDelegate(typeof(PlayerProxy), kCmdCmdForceKillMonsters, InvokeCmdCmdForceKillMonsters);
            RegisterCommandDelegate(typeof(PlayerProxy), kCmdCmdForceKillDefensePoints, InvokeCmdCmdForceKillDefensePoints);
            RegisterCommandDelegate(typeof(PlayerProxy), kCmdCmdSimulateDisconnection, InvokeCmdCmdSimulateDisconnection);
            RegisterCommandDelegate(typeof(PlayerProxy), kCmdCmdChangeTimeScale, InvokeCmdCmdChangeTimeScale);
            RegisterCommandDelegate(typeof(PlayerProxy), kCmdCmdSendSelection, InvokeCmdCmdSendSelection);
            RegisterCommandDelegate(typeof(PlayerProxy), kCmdCmdOverrideSelection, InvokeCmdCmdOverrideSelection);
            RegisterCommandDelegate(typeof(PlayerProxy), kCmdCmdSetMonsterOverride, InvokeCmdCmdSetMonsterOverride);
            RegisterCommandDelegate(typeof(PlayerProxy), kCmdCmdParseEnterMountableUnitRequest, InvokeCmdCmdParseEnterMountableUnitRequest);
            RegisterCommandDelegate(typeof(PlayerProxy), kCmdCmdParseLeaveMountableUnitRequest, InvokeCmdCmdParseLeaveMountableUnitRequest);
            RegisterCommandDelegate(typeof(PlayerProxy), kCmdCmdTrySpectateArmyUnit, InvokeCmdCmdTrySpectateArmyUnit);
            RegisterRpcDelegate(typeof(PlayerProxy), kTargetRpcTargetShowRespawn, InvokeRpcTargetShowRespawn);
            NetworkCRC.RegisterBehaviour("PlayerProxy", 0);
        }

        /// <summary>
        /// The command header, as every command of this object starts: two shorts, the packed
        /// command hash and this object's netId.
        /// </summary>
        private NetworkWriter StartCommand(int commandHash)
        {
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)commandHash);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            return networkWriter;
        }

        /// <summary>
        /// False where no client runs; on a host the command runs in place (true is returned only
        /// where it is to be sent).
        /// </summary>
        private bool ShouldSendCommand(string commandName, Action runOnHost)
        {
            // For example, CallCmdChangeUnit on a host calls CmdChangeUnit directly and sends no
            // message, while on a remote client this returns true and the message is sent.
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function " + commandName + " called on server.");
                return false;
            }
            if (isServer)
            {
                runOnHost();
                return false;
            }
            return true;
        }

        private static bool CanInvokeCommand(string commandName)
        {
            // Every invoke method checks this first, so a command that reaches a process with no
            // running server is logged and dropped.
            if (!NetworkServer.active)
            {
                Debug.LogError("Command " + commandName + " called on client.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The invoke methods cast the behaviour to PlayerProxy and read the arguments in the order
        /// the Call method wrote them; this command has none.
        /// </summary>
        protected static void InvokeCmdCmdRequestUnitSpawn(NetworkBehaviour obj, NetworkReader reader)
        {
            if (CanInvokeCommand("CmdRequestUnitSpawn"))
            {
                ((PlayerProxy)obj).CmdRequestUnitSpawn();
            }
        }

        protected static void InvokeCmdCmdChangeUnit(NetworkBehaviour obj, NetworkReader reader)
        {
            if (CanInvokeCommand("CmdChangeUnit"))
            {
                ((PlayerProxy)obj).CmdChangeUnit();
            }
        }

        protected static void InvokeCmdCmdForceKillMonsters(NetworkBehaviour obj, NetworkReader reader)
        {
            if (CanInvokeCommand("CmdForceKillMonsters"))
            {
                ((PlayerProxy)obj).CmdForceKillMonsters();
            }
        }

        protected static void InvokeCmdCmdForceKillDefensePoints(NetworkBehaviour obj, NetworkReader reader)
        {
            if (CanInvokeCommand("CmdForceKillDefensePoints"))
            {
                ((PlayerProxy)obj).CmdForceKillDefensePoints();
            }
        }

        protected static void InvokeCmdCmdSimulateDisconnection(NetworkBehaviour obj, NetworkReader reader)
        {
            if (CanInvokeCommand("CmdSimulateDisconnection"))
            {
                ((PlayerProxy)obj).CmdSimulateDisconnection();
            }
        }

        protected static void InvokeCmdCmdChangeTimeScale(NetworkBehaviour obj, NetworkReader reader)
        {
            if (CanInvokeCommand("CmdChangeTimeScale"))
            {
                ((PlayerProxy)obj).CmdChangeTimeScale(reader.ReadSingle());
            }
        }

        /// <summary>
        /// Reads an int for the unit type and then the ability byte array, matching
        /// CallCmdSendSelection's writes. Changing the order on only one side would misread both
        /// values.
        /// </summary>
        protected static void InvokeCmdCmdSendSelection(NetworkBehaviour obj, NetworkReader reader)
        {
            if (CanInvokeCommand("CmdSendSelection"))
            {
                ((PlayerProxy)obj).CmdSendSelection((UnitType)reader.ReadInt32(), Unity.GeneratedNetworkCode._ReadArrayByte_None(reader));
            }
        }

        protected static void InvokeCmdCmdOverrideSelection(NetworkBehaviour obj, NetworkReader reader)
        {
            if (CanInvokeCommand("CmdOverrideSelection"))
            {
                ((PlayerProxy)obj).CmdOverrideSelection((UnitType)reader.ReadInt32(), Unity.GeneratedNetworkCode._ReadArrayByte_None(reader));
            }
        }

        protected static void InvokeCmdCmdSetMonsterOverride(NetworkBehaviour obj, NetworkReader reader)
        {
            if (CanInvokeCommand("CmdSetMonsterOverride"))
            {
                ((PlayerProxy)obj).CmdSetMonsterOverride();
            }
        }

        /// <summary>
        /// Reads the packed uint that CallCmdParseEnterMountableUnitRequest wrote with
        /// WritePackedUInt32; a plain ReadUInt32 would not match it.
        /// </summary>
        protected static void InvokeCmdCmdParseEnterMountableUnitRequest(NetworkBehaviour obj, NetworkReader reader)
        {
            if (CanInvokeCommand("CmdParseEnterMountableUnitRequest"))
            {
                ((PlayerProxy)obj).CmdParseEnterMountableUnitRequest(reader.ReadPackedUInt32());
            }
        }

        protected static void InvokeCmdCmdParseLeaveMountableUnitRequest(NetworkBehaviour obj, NetworkReader reader)
        {
            if (CanInvokeCommand("CmdParseLeaveMountableUnitRequest"))
            {
                ((PlayerProxy)obj).CmdParseLeaveMountableUnitRequest();
            }
        }

        protected static void InvokeCmdCmdTrySpectateArmyUnit(NetworkBehaviour obj, NetworkReader reader)
        {
            if (CanInvokeCommand("CmdTrySpectateArmyUnit"))
            {
                ((PlayerProxy)obj).CmdTrySpectateArmyUnit(reader.ReadPackedUInt32());
            }
        }

        /// <summary>
        /// Runs on the receiving client with ClientScene.readyConnection as the connection, then
        /// reads the bool before the float, as CallTargetShowRespawn wrote them.
        /// </summary>
        protected static void InvokeRpcTargetShowRespawn(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("TargetRPC TargetShowRespawn called on server.");
                return;
            }
            ((PlayerProxy)obj).TargetShowRespawn(ClientScene.readyConnection, reader.ReadBoolean(), reader.ReadSingle());
        }

        public void CallCmdRequestUnitSpawn()
        {
            // The method group is the host path, so on a host CmdRequestUnitSpawn runs directly
            // and nothing is sent.
            if (ShouldSendCommand("CmdRequestUnitSpawn", CmdRequestUnitSpawn))
            {
                SendCommandInternal(StartCommand(kCmdCmdRequestUnitSpawn), 4, "CmdRequestUnitSpawn");
            }
        }

        public void CallCmdChangeUnit()
        {
            if (ShouldSendCommand("CmdChangeUnit", CmdChangeUnit))
            {
                SendCommandInternal(StartCommand(kCmdCmdChangeUnit), 4, "CmdChangeUnit");
            }
        }

        public void CallCmdForceKillMonsters()
        {
            if (ShouldSendCommand("CmdForceKillMonsters", CmdForceKillMonsters))
            {
                SendCommandInternal(StartCommand(kCmdCmdForceKillMonsters), 4, "CmdForceKillMonsters");
            }
        }

        public void CallCmdForceKillDefensePoints()
        {
            if (ShouldSendCommand("CmdForceKillDefensePoints", CmdForceKillDefensePoints))
            {
                SendCommandInternal(StartCommand(kCmdCmdForceKillDefensePoints), 4, "CmdForceKillDefensePoints");
            }
        }

        public void CallCmdSimulateDisconnection()
        {
            if (ShouldSendCommand("CmdSimulateDisconnection", CmdSimulateDisconnection))
            {
                SendCommandInternal(StartCommand(kCmdCmdSimulateDisconnection), 4, "CmdSimulateDisconnection");
            }
        }

        public void CallCmdChangeTimeScale(float newTimeScale)
        {
            // The lambda captures the argument for the host path; on a client the float is written
            // after the header.
            if (ShouldSendCommand("CmdChangeTimeScale", () => CmdChangeTimeScale(newTimeScale)))
            {
                NetworkWriter networkWriter = StartCommand(kCmdCmdChangeTimeScale);
                networkWriter.Write(newTimeScale);
                SendCommandInternal(networkWriter, 4, "CmdChangeTimeScale");
            }
        }

        public void CallCmdSendSelection(UnitType selectedUnitType, byte[] abilities)
        {
            if (ShouldSendCommand("CmdSendSelection", () => CmdSendSelection(selectedUnitType, abilities)))
            {
                NetworkWriter networkWriter = StartCommand(kCmdCmdSendSelection);
                // The enum is sent as an int and the array through _WriteArrayByte_None, the same
                // pair the invoke method reads back.
                networkWriter.Write((int)selectedUnitType);
                Unity.GeneratedNetworkCode._WriteArrayByte_None(networkWriter, abilities);
                SendCommandInternal(networkWriter, 4, "CmdSendSelection");
            }
        }

        public void CallCmdOverrideSelection(UnitType selectedUnitType, byte[] abilities)
        {
            if (ShouldSendCommand("CmdOverrideSelection", () => CmdOverrideSelection(selectedUnitType, abilities)))
            {
                NetworkWriter networkWriter = StartCommand(kCmdCmdOverrideSelection);
                networkWriter.Write((int)selectedUnitType);
                Unity.GeneratedNetworkCode._WriteArrayByte_None(networkWriter, abilities);
                SendCommandInternal(networkWriter, 4, "CmdOverrideSelection");
            }
        }

        public void CallCmdSetMonsterOverride()
        {
            if (ShouldSendCommand("CmdSetMonsterOverride", CmdSetMonsterOverride))
            {
                SendCommandInternal(StartCommand(kCmdCmdSetMonsterOverride), 4, "CmdSetMonsterOverride");
            }
        }

        public void CallCmdParseEnterMountableUnitRequest(uint mountableUnitNetId)
        {
            if (ShouldSendCommand("CmdParseEnterMountableUnitRequest", () => CmdParseEnterMountableUnitRequest(mountableUnitNetId)))
            {
                NetworkWriter networkWriter = StartCommand(kCmdCmdParseEnterMountableUnitRequest);
                // Written packed, so small ids take fewer bytes, and the invoke method reads it
                // packed too.
                networkWriter.WritePackedUInt32(mountableUnitNetId);
                SendCommandInternal(networkWriter, 4, "CmdParseEnterMountableUnitRequest");
            }
        }

        public void CallCmdParseLeaveMountableUnitRequest()
        {
            if (ShouldSendCommand("CmdParseLeaveMountableUnitRequest", CmdParseLeaveMountableUnitRequest))
            {
                SendCommandInternal(StartCommand(kCmdCmdParseLeaveMountableUnitRequest), 4, "CmdParseLeaveMountableUnitRequest");
            }
        }

        public void CallCmdTrySpectateArmyUnit(uint unitNetworkId)
        {
            if (ShouldSendCommand("CmdTrySpectateArmyUnit", () => CmdTrySpectateArmyUnit(unitNetworkId)))
            {
                NetworkWriter networkWriter = StartCommand(kCmdCmdTrySpectateArmyUnit);
                networkWriter.WritePackedUInt32(unitNetworkId);
                SendCommandInternal(networkWriter, 4, "CmdTrySpectateArmyUnit");
            }
        }

        public void CallTargetShowRespawn(NetworkConnection connection, bool showRespawn, float respawnTime)
        {
            // Only the server may send this; a client logs an error and returns.
            if (!NetworkServer.active)
            {
                Debug.LogError("TargetRPC Function TargetShowRespawn called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            // The second short differs from the one in the command header. The payload follows in
            // the order the client reads it: bool, then float.
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kTargetRpcTargetShowRespawn);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(showRespawn);
            networkWriter.Write(respawnTime);
            // Sent only to the given connection, so only that player's client runs
            // TargetShowRespawn.
            SendTargetRPCInternal(connection, networkWriter, 4, "TargetShowRespawn");
        }

        #endregion
    }
}
