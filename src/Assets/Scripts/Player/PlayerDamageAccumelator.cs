/*
 * On the server, adds up the damage a non-bot player's unit deals to each other unit and sends the
 * totals to that player's client in one batched message at a set interval. On the client, it
 * decodes that message and raises static events. On spawn, PlayerOnUnitSpawned attaches a
 * CallbackNetworkSender whose callback, WriteInflictedDamageCallback, writes the totals and
 * empties the dictionary that UnitOnDamageInflicted fills. The client handler reads a count byte,
 * then net id and damage pairs, in the same order the writer emits them. A game state change
 * clears pending totals, and the first scene change drops every static event subscriber.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Abilities;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Player {
    public class PlayerDamageAccumelator : NestedProxyObject {
        /// <summary>
        /// Interval handed to the CallbackNetworkSender created in PlayerOnUnitSpawned; the
        /// inspector limits it to 0.01 to 1.
        /// </summary>
        [Range(0.01f, 1f)]
        [Tooltip("Time interval to send updates on damage done by the player")]
        [SerializeField]
        private float _damageDoneUpdateRate = 0.2f;


        /// <summary>
        /// Damage summed per target unit since the last send, emptied after each written message
        /// and on every game state change.
        /// </summary>
        private readonly Dictionary<BaseUnit, float> _accumelatedUnitDamage = new Dictionary<BaseUnit, float>();
        /// <summary>
        /// The unit from the most recent spawn; the write callback sends nothing unless it exists
        /// and is alive.
        /// </summary>
        private BaseUnit _unit;
        
        /// <summary>
        /// Raised on the client once per received entry with the summed damage and the target
        /// object. It is static, so it is shared by every instance and reset to null on scene
        /// change.
        /// </summary>
        public static event Action<float , GameObject> DamageInflictedClient;
        
        /// <summary>
        /// Raised after DamageInflictedClient, only for targets carrying a BaseMonster component.
        /// </summary>
        public static event Action<float, GameObject> DamageInflictedToMonsterClient;

        private PlayerControllerServer _player;

        /// <summary>
        /// Only the local player's connection registers the static handler for the message type
        /// that WriteInflictedDamageCallback writes.
        /// </summary>
        public override void OnStartLocalPlayer() {
            connectionToServer.RegisterHandler((short) MessageType.DamageInflictedToGameObject, OnDamageInflicted);
        }

        private static void OnDamageInflicted(NetworkMessage netMsg) {
            if (PlayerControllerClient.Me == null) {
                Debug.LogWarning("Received damage inflicted message while no player controller is present!");
                return;
            }
            var reader = netMsg.reader;
            // One byte gives the number of entries; each entry is a net id followed by a float.
            var count = reader.ReadByte();
            for (var i = 0; i < count; i++) {
                var unitNetId = reader.ReadNetworkId();
                var inflictedDamage = reader.ReadSingle();

                // A target not found on this client is skipped, but its id and damage were already
                // read, so the next entry still starts at the right place.
                var unit = ClientScene.FindLocalObject(unitNetId);
                if (unit == null) {
                    Debug.LogWarning(string.Format("Received damage inflicted on unit I can't find! (netId: {0})", unitNetId.Value));
                    continue;
                }

                DamageInflictedClient.SafeInvoke(inflictedDamage, unit);
                // For example, an entry of 25 damage on a monster raises both events with 25; on
                // any other unit only the first event fires.
                if (unit.GetComponent<BaseMonster>() != null) {
                    DamageInflictedToMonsterClient.SafeInvoke(inflictedDamage, unit);
                }
            }
        }

        public override void OnStartServer() {
            base.OnStartServer();

            // Server-only setup; without a PlayerControllerServer on the same object the component
            // removes itself.
            _player = GetComponent<PlayerControllerServer>();
            if (_player == null) {
                Debug.LogError("PlayerDamageAccumelator must be placed on the BasePlayerController!");
                Destroy(this);
                return;
            }

            // Bot players are not tracked; the component removes itself before subscribing to
            // anything.
            if (_player.ServerController.IsBot) {
                Destroy(this);
                return;
            }

            // Tracking starts only once a unit spawns, since damage events come from the unit.
            _player.ServerController.UnitSpawned += PlayerOnUnitSpawned;
        }

        private void OnDestroy() {
            // The guard covers a component destroyed before OnStartServer found a controller.
            if (_player != null && _player.ServerController != null) {
                _player.ServerController.UnitSpawned -= PlayerOnUnitSpawned;
            }
        }

        /// <summary>
        /// Runs on every spawn and creates a fresh sender each time. The sender is destroyed when
        /// the unit dies, so no updates go out for a dead unit.
        /// </summary>
        private void PlayerOnUnitSpawned(PlayerControllerServer player, BaseUnit baseUnit) {
            _unit = baseUnit;
            var damageInflictedCallbackSender =
                NetworkSender.AddToGameObject<CallbackNetworkSender>(this, _damageDoneUpdateRate, persistent: true);
            damageInflictedCallbackSender.WriteMessageCallback = WriteInflictedDamageCallback;

            CobraStateMachine.GameStateChanged += GameFlowManagerOnGameStateChanged;
            _unit.DamageInflicted += UnitOnDamageInflicted;
            _unit.Damageable.Died += damageable => Destroy(damageInflictedCallbackSender);
        }

        private void GameFlowManagerOnGameStateChanged(GameStateType gameStateType) {
            _accumelatedUnitDamage.Clear();
        }

        /// <summary>
        /// Hits on objects without a BaseUnit are ignored. For example, hits of 10 and 15 on the
        /// same unit before a send become one entry of 25.
        /// </summary>
        private void UnitOnDamageInflicted(BaseAbility ability, float damageAmount, Damageable damageable) {
            if (damageable == null) {
                return;
            }
            var monster = damageable.GetComponent<BaseUnit>();
            if (monster == null) {
                return;
            }

            if (!_accumelatedUnitDamage.ContainsKey(monster)) {
                _accumelatedUnitDamage[monster] = damageAmount;
            }
            else {
                _accumelatedUnitDamage[monster] += damageAmount;
            }
        }

        /// <summary>
        /// Returns false and writes nothing when there is no live unit, the game is not Running, or
        /// nothing has been accumulated.
        /// </summary>
        private bool WriteInflictedDamageCallback(NetworkWriter networkWriter) {
            if (_unit == null || !_unit.Damageable.IsAlive || CobraStateMachine.Instance.GameState != GameStateType.Running || _accumelatedUnitDamage.Count == 0) {
                return false;
            }
            networkWriter.StartMessage((short) MessageType.DamageInflictedToGameObject);
            // The count is written before the entries, as OnDamageInflicted reads it.
            networkWriter.Write((byte) _accumelatedUnitDamage.Count);
            foreach (var inflict in _accumelatedUnitDamage) {
                // A target destroyed since it was hit compares equal to null under Unity's
                // equality. An empty id with zero damage is written so the number of pairs still
                // matches the count byte.
                if (inflict.Key == null) {
                    Debug.LogWarning("Still pointing to null or destroyed unit");
                    networkWriter.Write(new NetworkInstanceId());
                    networkWriter.Write(0f);
                    continue;
                }
                networkWriter.Write(inflict.Key.netId);
                networkWriter.Write(inflict.Value);
            }
            networkWriter.FinishMessage();
            // Clearing after the write means each hit's damage is sent once.
            _accumelatedUnitDamage.Clear();
            return true;
        }

        private void Start() {
            SceneManager.activeSceneChanged += SceneManagerOnActiveSceneChanged;
        }

        /// <summary>
        /// Handles only the first scene change: it unsubscribes itself and the game state handler
        /// and clears both static events, so handlers from the old scene are not invoked.
        /// </summary>
        private void SceneManagerOnActiveSceneChanged(Scene previousScene, Scene scene) {
            SceneManager.activeSceneChanged -= SceneManagerOnActiveSceneChanged;
            CobraStateMachine.GameStateChanged -= GameFlowManagerOnGameStateChanged;
            DamageInflictedClient = null;
            DamageInflictedToMonsterClient = null;
        }
    }
}
