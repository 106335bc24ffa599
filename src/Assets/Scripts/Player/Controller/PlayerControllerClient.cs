/*
 * Runs the player controller on each client, both for the local player and for remote proxies;
 * only the local instance talks to the server. When the local player starts, it publishes itself
 * as the static Me, registers message handlers, adds an input controller and tells the server it
 * is ready. The server then sends the id of the player's unit, which is looked up and bound, and
 * LocalUnitSpawned is raised. Targeted server calls deliver rewards, round-over results, arena
 * unlocks, acid cover and reconnect notices, which become events or UI calls. Each such call has a
 * server-side Call method that writes its arguments and a static Invoke method that reads them
 * back in the same order.
 */
using System;
using Assets.Scripts.Controls;
using Assets.Scripts.Messages;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Server;
using Assets.Scripts.Spectating;
using Assets.Scripts.UI;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using MideRel.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Player.Controller
{
    /// <summary>
    /// Client/Proxy player controller - An object available on the client, both for local and remote players.
    /// On the client, handles the local player's commands by communicating them to the server.
    /// </summary>
    [RequireComponent(typeof(PlayerNetworkMountableUnitControls))]
    public class PlayerControllerClient : BasePlayerController
    {
        #region Statics, Properties and Events

        #region Delegates
        /// <summary>
        /// The position arrives over the network as a Vector2 and is converted to a Vector3 before
        /// this delegate is raised.
        /// </summary>
        public delegate void ReceivedRewardDelegate(Reward receivedReward, Vector3 receivedPosition);
        #endregion

        /// <summary>
        /// Null means no forced movement; otherwise it holds the short angle computed by
        /// SetForcedMovement.
        /// </summary>
        private short? _forcedMovementAngle;
        /// <summary>
        /// Reset when the local player starts and again each time the application resumes from a
        /// pause, so it measures time since the latest of the two.
        /// </summary>
        private float _clientStartSessionTime;
        /// <summary>
        /// Set to true in OnStartLocalPlayer and set to false when a spawn message is flagged as a
        /// reconnection.
        /// </summary>
        public bool IsFirstSpawnInRound;

        /// <summary>
        /// Event will be raised when the local player unit is spawned.
        /// If you to subscribe this late. Use LocalUnitSpawned.
        /// </summary>
        private static event Action _localUnitSpawned;
        /// <summary>
        /// A handler added after the local unit exists is called at once and also stays subscribed,
        /// so it runs again on any later spawn.
        /// </summary>
        public static event Action LocalUnitSpawned
        {
            add
            {
                // Null handlers are dropped, so nothing is called or stored.
                if (value == null)
                {
                    return;
                }

                if (Me != null && Me.Unit != null)
                {
                    value();
                }

                _localUnitSpawned += value;
            }
            remove
            {
                // Removing a handler is skipped when the handler is null or when nothing is
                // subscribed.
                if (value == null || _localUnitSpawned == null)
                {
                    return;
                }

                _localUnitSpawned -= value;
            }
        }

        /// <summary>
        /// Raised from OnStartLocalPlayer after Me is set, so handlers can already read Me.
        /// </summary>
        public static event Action LocalPlayerControllerAssigned;

        /// <summary>
        /// Raised on the client after receiving the reward
        /// </summary>
        public event ReceivedRewardDelegate ReceivedReward;

        public event Action<RoundOverPlayerResult, int> ReceivedRoundOverResults;

        public event Action<ArenaUnlockData> ReceivedRoundOverUnlocks;

        public float ClientStartSessionTime { get { return _clientStartSessionTime; } }

        /// <summary>
        /// Set only by the local player's controller and cleared in OnDestroy if it still points at
        /// that instance; remote proxies never set it.
        /// </summary>
        public static PlayerControllerClient Me { get; private set; }

        public BasePlayerInputController BasePlayerInputController { get; private set; }

        public UnitSelectionControllerClient UnitSelectionControllerClient { get; private set; }

        public PlayerNetworkMountableUnitControls NetworkMountableUnitControls { get; private set; }

        public short? ForcedMovementAngle
        {
            get { return _forcedMovementAngle; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Wait until the unit has been spawned
        /// </summary>
        /// <returns></returns>
        public static RSG.IPromise WhenLocalUnitSpawned()
        {
            // Resolves once Me and its Unit are both non-null; it uses a 60 second timeout,
            // against the 10 second default used for the controller alone.
            return PromiseUtils.WaitForCondition(
                () => Me != null && Me.Unit != null, 60f);
        }

        public static RSG.IPromise WhenLocalControllerAssigned(float timeout = 10f)
        {
            return PromiseUtils.WaitForCondition(
                () => Me != null,
                timeout);
        }

        /// <summary>
        /// Runs on every instance, remote proxies included, so each one subscribes to defense point
        /// destruction; OnDestroy removes the subscription.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            UnitSelectionControllerClient = GetComponent<UnitSelectionControllerClient>();
            NetworkMountableUnitControls = GetComponent<PlayerNetworkMountableUnitControls>();

            // Every instance subscribes here, remote proxies included, so each one reacts to a
            // destroyed defense point.
            DefensePoint.ClientDestroyed += OnDefensePointDestroyed;
        }

        private void OnDefensePointDestroyed(DefensePoint defensePoint)
        {
            // Destruction of any defense point other than the current Instance is ignored.
            if (DefensePoint.Instance != defensePoint)
            {
                return;
            }

            SpectatingManager.Start(SpectatingType.DefensePoint);
        }

        /// <summary>
        /// The server moves the dead player's view area to the spectated unit, so that what is
        /// around it stays visible to this client.
        /// </summary>
        private void OnStartSpectating(GameObject spectatedGameObject)
        {
            // Objects without a BaseUnit are ignored; the server receives only the unit's network
            // id value.
            BaseUnit spectatedUnit = spectatedGameObject.GetComponent<BaseUnit>();
            if (spectatedUnit != null)
            {
                OwningProxy.CallCmdTrySpectateArmyUnit(spectatedUnit.netId.Value);
            }
        }

        private void OnApplicationPause(bool didPause)
        {
            // Pausing changes nothing; only a resume restarts the session clock.
            if (didPause)
                return;
            _clientStartSessionTime = Time.time;
        }

        #region Network Messages

        /// <summary>
        /// The order matters: Me is set before the assigned event so handlers can use it, and
        /// handlers are registered before the server is told the controller exists, so the spawn
        /// reply cannot arrive unhandled.
        /// </summary>
        public override void OnStartLocalPlayer()
        {
            Me = this;
            RegisterToNetworkMessages();
            _clientStartSessionTime = Time.time;
            IsFirstSpawnInRound = true;
            gameObject.name = "Local Player controller";

            // Disconnections default to the reconnect type from here on, until
            // ForceClientDisconnect is called with trulyDisconnected.
            WelrenexNetworkManager.Instance.SetDefaultForcedDisconnectionType(ForcedDisconnectionType.ShouldReconnect);

            // A throwing subscriber is logged and swallowed so that input, spectating and the
            // server notification below are still set up.
            try
            {
                ActionExtensions.SafeInvoke(LocalPlayerControllerAssigned, true);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to call LocalPlayerControllerAssigned!\n" + e);
            }

            // Only the local player's controller gets an input component; remote proxies never
            // reach this line.
            BasePlayerInputController = gameObject.AddComponent<MobilePlayerInputController>();
            SpectatingManager.StartSpectating += OnStartSpectating;

            //Raise an event on the server to notify the player is the local player
            connectionToServer.SendByChannel((short)GameNetworkMessageType.ClientControllerSpawned, new UnityEngine.Networking.NetworkSystem.EmptyMessage(), 4);
        }

        /// <summary>
        /// Does nothing when there is no connection or it is already closed; otherwise the
        /// disconnect type is optionally switched to normal before closing.
        /// </summary>
        public void ForceClientDisconnect(bool trulyDisconnected = false)
        {
            if (connectionToServer == null || !(connectionToServer.isConnected))
                return;

            //After dcing set type to normal disconnect
            if (trulyDisconnected)
            {
                WelrenexNetworkManager.Instance.SetDefaultForcedDisconnectionType(ForcedDisconnectionType.NormalDisconnection);
            }

            connectionToServer.Disconnect();
        }

        /// <summary>
        /// Handlers live on connectionToServer; TargetReconnecting later removes every
        /// GameNetworkMessageType handler, these two included.
        /// </summary>
        private void RegisterToNetworkMessages()
        {
            connectionToServer.RegisterHandler((short)GameNetworkMessageType.Teleported, OnTeleported);
            connectionToServer.RegisterHandler((short)GameNetworkMessageType.PlayerObjectSpawned, PlayerObjectSpawnedMessageReceived);
        }

        private void PauseEditorHandler(NetworkMessage netMsg)
        {
        }

        private void OnTeleported(NetworkMessage netMsg)
        {
            TeleportEffect.instance.Activate();
        }

        [Client]
        private void PlayerObjectSpawnedMessageReceived(NetworkMessage netMsg)
        {
            // A reconnection spawn is not the first spawn of the round; the unit is then looked up
            // by its network id, and the callback may receive null if it is not found.
            UnitSpawnedMessage msg = netMsg.ReadMessage<UnitSpawnedMessage>();

            if (msg.isReconnection)
            {
                IsFirstSpawnInRound = false;
            }

            NetworkUtil.FindLocalClientObject(new NetworkInstanceId(msg.id), FoundLocalUnitCallback, 3, 0.5f);
        }

        /// <summary>
        /// Gets null when the lookup fails; the error is logged only if no unit was bound earlier,
        /// so a failed lookup after a successful one stays silent.
        /// </summary>
        private void FoundLocalUnitCallback(GameObject unitGameObject)
        {
            if (unitGameObject == null)
            {
                if (Unit == null)
                {
                    Debug.LogError("Failed to find local unit!");
                }

                return;
            }

            // The unit is bound first so that Me.Unit is non-null when subscribers of the spawned
            // event run, which matches the check in the LocalUnitSpawned add accessor.
            AssociateUnit(unitGameObject.GetComponent<BaseUnit>(), false);
            Unit.SetControlScheme();
            Unit.gameObject.name = "Local player proxy";
            Unit.FlagAsPlayerOwnedUnit();

            ActionExtensions.SafeInvoke(_localUnitSpawned, true);
            MonoSingleton<UnitVisualsManager>.instance.SetAllUnitRelativeXRayColor();
            MonoSingleton<GameUIManager>.instance.HideRespawn();
        }

        [Client]
        public void SetForcedMovement(Vector2? forcedMovementDirection)
        {
            // A direction such as (1, 0) is turned into a Vector3 and then into a short angle;
            // passing null clears the forced movement.
            if (forcedMovementDirection.HasValue)
            {
                _forcedMovementAngle = forcedMovementDirection.Value.AsVector3().AsShortAngle();
            }
            else
            {
                _forcedMovementAngle = null;
            }
        }

        [TargetRpc]
        public void TargetReconnecting(NetworkConnection connection)
        {
            Debug.Log("Detected reconnection, removing connection handlers");

            // Walks every value of the message type enum, so it also unregisters types this class
            // never registered.
            foreach (GameNetworkMessageType type in Enum.GetValues(typeof(GameNetworkMessageType)))
            {
                connectionToServer.UnregisterHandler((short)type);
            }
        }

        [TargetRpc]
        public void TargetCoverScreenWithAcid(NetworkConnection connection, float duration)
        {
            MonoSingleton<AcidCover>.instance.Activate(duration);
        }

        [TargetRpc(channel = 1)]
        public void TargetSendReceivedReward(NetworkConnection connection, Reward receivedReward, Vector2 receivedPosition)
        {
            // Subscribers are notified before the coins are emitted.
            if (ReceivedReward != null)
            {
                ReceivedReward(receivedReward, receivedPosition.AsVector3());

            }

            // This expects a bound local unit, since its Model and IsMonster are passed to the
            // coin emitter.
            MonoSingleton<CoinEmitter>.instance.EmitCoins(receivedReward.HardCurrency, receivedPosition.AsVector3(), Unit.Model, Unit.IsMonster, 0.01f);

        }

        [TargetRpc]
        public void TargetArenaUnlocked(NetworkConnection playerConnection, string rawJsonData)
        {
            // A null or empty payload, or one that deserializes to null, is dropped without
            // raising any event.
            if (string.IsNullOrEmpty(rawJsonData))
            {
                return;
            }

            ArenaUnlockData arenaUnlockData = JsonUtil.Deserialize<ArenaUnlockData>(rawJsonData);

            if (arenaUnlockData == null)
            {
                return;
            }
            
            // Subscribers run first, then player data is refreshed through Me's proxy, then the
            // unlocked roles are stored; arena unlocks are applied only when a client manager
            // instance exists.
            ActionExtensions.SafeInvoke(ReceivedRoundOverUnlocks, arenaUnlockData, true);

            Me.OwningProxy.UpdatePlayerData();

            PlayerMetaStateClientManager.UpdateUnlockedUnits(arenaUnlockData.Roles);
            if (PlayerMetaStateClientManager.ClientInstance != null)
            {
                PlayerMetaStateClientManager.ClientInstance.UpdateArenaUnlocks(arenaUnlockData);
            }
        }

        [TargetRpc(channel = 4)]
        public void TargetRoundOverGains(
            NetworkConnection playerConnection,
            RoundOverPlayerResult roundOverPlayerResult,
            int mutationPoints)
        {
            // The chest amount is updated before ReceivedRoundOverResults is raised.
            PlayerMetaStateClientManager.UpdateArmyChestAmount(roundOverPlayerResult);
            ActionExtensions.SafeInvoke(ReceivedRoundOverResults, roundOverPlayerResult, mutationPoints, true);
        }

        #endregion

        /// <summary>
        /// Me is cleared only if it still refers to this instance, so destroying a remote proxy
        /// leaves the local controller in place.
        /// </summary>
        private void OnDestroy()
        {
            if (Me == this)
            {
                Me = null;
            }
            ReceivedRoundOverResults = null;
            ReceivedReward = null;
            ReceivedReward = null;

            DefensePoint.ClientDestroyed -= OnDefensePointDestroyed;
            SpectatingManager.StartSpectating -= OnStartSpectating;
        }

        #endregion

        #region Code Generation

        /// <summary>
        /// Each target call has one id; the Call method writes it into the message and the receiver
        /// uses it to find the Invoke delegate registered below, so the two sides must agree on
        /// every value.
        /// </summary>
        private static int kTargetRpcTargetCoverScreenWithAcid = -1761469768;
        private static int kTargetRpcTargetReconnecting = -1293473853;
        private static int kTargetRpcTargetSendReceivedReward = 1702127261;
        private static int kTargetRpcTargetArenaUnlocked = -1000252618;
        private static int kTargetRpcTargetRoundOverGains = 935980230;

        /// <summary>
        /// Registers each Invoke method under its id so incoming target calls for this type can be
        /// dispatched.
        /// </summary>
        static PlayerControllerClient()
        {
            RegisterRpcDelegate(typeof(PlayerControllerClient), kTargetRpcTargetCoverScreenWithAcid, InvokeRpcTargetCoverScreenWithAcid);
            RegisterRpcDelegate(typeof(PlayerControllerClient), kTargetRpcTargetReconnecting, InvokeRpcTargetReconnecting);
            RegisterRpcDelegate(typeof(PlayerControllerClient), kTargetRpcTargetSendReceivedReward, InvokeRpcTargetSendReceivedReward);
            RegisterRpcDelegate(typeof(PlayerControllerClient), kTargetRpcTargetArenaUnlocked, InvokeRpcTargetArenaUnlocked);
            RegisterRpcDelegate(typeof(PlayerControllerClient), kTargetRpcTargetRoundOverGains, InvokeRpcTargetRoundOverGains);
            NetworkCRC.RegisterBehaviour("PlayerControllerClient", 0);
        }

        /// <summary>
        /// Refuses to run when no client is active; the connection argument is not read from the
        /// message but replaced by ClientScene.readyConnection, and the duration is read as a
        /// single float.
        /// </summary>
        protected static void InvokeRpcTargetCoverScreenWithAcid(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("TargetRPC TargetCoverScreenWithAcid called on server.");
                return;
            }
            ((PlayerControllerClient)obj).TargetCoverScreenWithAcid(ClientScene.readyConnection, reader.ReadSingle());
        }

        /// <summary>
        /// Runs only on the server; it writes a header, the packed call id, this object's netId and
        /// then the arguments, in the same order Invoke reads them back.
        /// </summary>
        public void CallTargetCoverScreenWithAcid(NetworkConnection connection, float duration)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("TargetRPC Function TargetCoverScreenWithAcid called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kTargetRpcTargetCoverScreenWithAcid);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(duration);
            // The trailing number is the channel; it is 0 here, 1 for rewards and 4 for round-over
            // gains, matching the channel values on the target methods.
            SendTargetRPCInternal(connection, networkWriter, 0, "TargetCoverScreenWithAcid");
        }

        /// <summary>
        /// This call has no payload beyond the header, so nothing is read from the reader.
        /// </summary>
        protected static void InvokeRpcTargetReconnecting(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("TargetRPC TargetReconnecting called on server.");
                return;
            }
            ((PlayerControllerClient)obj).TargetReconnecting(ClientScene.readyConnection);
        }

        /// <summary>
        /// The reward is read first and the Vector2 position second, mirroring
        /// CallTargetSendReceivedReward.
        /// </summary>
        protected static void InvokeRpcTargetSendReceivedReward(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("TargetRPC TargetSendReceivedReward called on server.");
                return;
            }
            ((PlayerControllerClient)obj).TargetSendReceivedReward(ClientScene.readyConnection, Unity.GeneratedNetworkCode._ReadReward_None(reader), reader.ReadVector2());
        }

        /// <summary>
        /// The JSON arrives as a plain string; an empty one is ignored by TargetArenaUnlocked.
        /// </summary>
        protected static void InvokeRpcTargetArenaUnlocked(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("TargetRPC TargetArenaUnlocked called on server.");
                return;
            }
            ((PlayerControllerClient)obj).TargetArenaUnlocked(ClientScene.readyConnection, reader.ReadString());
        }

        /// <summary>
        /// The mutation points are read as a packed unsigned value and cast back to int, so a
        /// negative value sent as (uint)(-1), which is 4294967295, reads back as -1.
        /// </summary>
        protected static void InvokeRpcTargetRoundOverGains(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("TargetRPC TargetRoundOverGains called on server.");
                return;
            }
            ((PlayerControllerClient)obj).TargetRoundOverGains(ClientScene.readyConnection, Unity.GeneratedNetworkCode._ReadRoundOverPlayerResult_None(reader), (int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Only the header, the id and the netId are written, which tells the client to unregister
        /// its message handlers.
        /// </summary>
        public void CallTargetReconnecting(NetworkConnection connection)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("TargetRPC Function TargetReconnecting called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kTargetRpcTargetReconnecting);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendTargetRPCInternal(connection, networkWriter, 0, "TargetReconnecting");
        }

        /// <summary>
        /// Sent on channel 1, matching the channel on TargetSendReceivedReward.
        /// </summary>
        public void CallTargetSendReceivedReward(NetworkConnection connection, Reward receivedReward, Vector2 receivedPosition)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("TargetRPC Function TargetSendReceivedReward called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kTargetRpcTargetSendReceivedReward);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            Unity.GeneratedNetworkCode._WriteReward_None(networkWriter, receivedReward);
            networkWriter.Write(receivedPosition);
            SendTargetRPCInternal(connection, networkWriter, 1, "TargetSendReceivedReward");
        }

        /// <summary>
        /// The raw JSON string is written as is and parsed on the client.
        /// </summary>
        public void CallTargetArenaUnlocked(NetworkConnection playerConnection, string rawJsonData)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("TargetRPC Function TargetArenaUnlocked called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kTargetRpcTargetArenaUnlocked);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(rawJsonData);
            SendTargetRPCInternal(playerConnection, networkWriter, 0, "TargetArenaUnlocked");
        }

        /// <summary>
        /// Sent on channel 4; the int mutation points are cast to uint for packing and cast back to
        /// int on the receiving side.
        /// </summary>
        public void CallTargetRoundOverGains(NetworkConnection playerConnection, RoundOverPlayerResult roundOverPlayerResult, int mutationPoints)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("TargetRPC Function TargetRoundOverGains called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kTargetRpcTargetRoundOverGains);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            Unity.GeneratedNetworkCode._WriteRoundOverPlayerResult_None(networkWriter, roundOverPlayerResult);
            networkWriter.WritePackedUInt32((uint)mutationPoints);
            SendTargetRPCInternal(playerConnection, networkWriter, 4, "TargetRoundOverGains");
        }

        #endregion
    }
}
