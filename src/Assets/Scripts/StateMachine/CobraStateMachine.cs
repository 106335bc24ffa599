/*
 * Keeps one live global game-state machine in step between server and clients. When the server
 * starts, the state list is filled from the tutorial or game holder and StartingGameServer is
 * entered. SetGlobalState finds the first listed state with the requested type, stores the type in
 * the synced field and switches to that state. Clients receive the type through OnDeserialize,
 * pass it to OnGameStateSyncVarChanged and make the same switch locally. A host skips that hook
 * because its server side has already switched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Networking;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using MideRel.Extensions;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine
{
    /// <summary>
    /// Syncs at most every 0.1 s on channel 4; GetNetworkChannel returns the same channel.
    /// </summary>
    [NetworkSettings(sendInterval = 0.1f, channel = 4)]
    public class CobraStateMachine : NetworkedStateMachine
    {
        /// <summary>
        /// Holds the current GameStateType and is replicated to clients under dirty bit 1.
        /// </summary>
        [SyncVar(hook = "OnGameStateSyncVarChanged")]
        private GameStateType _gameStateSyncVar;

        [SerializeField]
        [Tooltip("The tutorial states holder")]
        private StatesHolder _tutorialStatesHolder;

        [Tooltip("The game states holder")]
        [SerializeField]
        private StatesHolder _gameStatesHolder;
        /// <summary>
        /// Filled at runtime from a holder; because lookups use FirstOrDefault, the earlier entry
        /// wins when two states share a GameStateType.
        /// </summary>
        [SerializeField]
        private List<BaseNetworkedGameState> _globalNetworkedStates = new List<BaseNetworkedGameState>();
        public static CobraStateMachine Instance { get; private set; }
        public static event Action<GameStateType> GameStateChanged;

        public DateTime LastGameStateChange { get; set; }

        /// <summary>
        /// The setter stores the value through Network_gameStateSyncVar, which marks it dirty for
        /// clients. It then stamps LastGameStateChange with local time and raises GameStateChanged,
        /// so handlers already read the new value.
        /// </summary>
        public GameStateType GameState
        {
            get
            {
                return _gameStateSyncVar;
            }
            private set
            {
                Network_gameStateSyncVar = value;
                LastGameStateChange = DateTime.Now;
                Debug.Log("Game State Changed to :" + value);
                ActionExtensions.SafeInvoke(GameStateChanged, _gameStateSyncVar, true);
            }
        }

        /// <summary>
        /// A duplicate destroys only this component, not its GameObject. Only the live instance
        /// subscribes to ServerStarted, and WelrenexNetworkManager.Instance must already be set
        /// when this runs.
        /// </summary>
        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                UnityEngine.Object.Destroy(this);
            }
            else
            {
                Instance = this;
                WelrenexNetworkManager.Instance.ServerStarted += OnServerStarted;
            }
        }

        /// <summary>
        /// The tutorial flag is read once here to decide which holder supplies the server's states.
        /// </summary>
        private void OnServerStarted()
        {
            _globalNetworkedStates.AddRange(GetStates(TutorialFlowManager.IsTutorialActive));
            StartGameServer();
        }
        private void OnDestroy()
        {
            // Only the live instance clears the static event; a duplicate removed in Awake leaves
            // the live instance's subscribers alone.
            if (Instance == this)
            {
                CobraStateMachine.GameStateChanged = null;
            }
        }
        /// <summary>
        /// Returns no states once the list is already filled (a reconnecting client starts again),
        /// so a second fill does not double the list.
        /// </summary>
        private BaseNetworkedGameState[] GetStates(bool isTutorial)
        {
            //should not be set twice
            if (!_globalNetworkedStates.IsNullOrEmpty())
            {
                return new BaseNetworkedGameState[0];
            }

            // For example, isTutorial true picks _tutorialStatesHolder. Clients always pass false,
            // so they always take the game holder.
            var holder = !isTutorial ? _gameStatesHolder : _tutorialStatesHolder;
            return holder.States;
        }

        /// <summary>
        /// With forceState true, the currently active type can be entered again. If no state
        /// matches, an error is logged and neither GameState nor the current state changes.
        /// GameState is set before SetState, so the synced value and the event change before the
        /// old state exits.
        /// </summary>
        public void SetGlobalState(GameStateType gameState, bool forceState = false)
        {
            //don't switch state if its already active
            if (gameState == GameState && !forceState)
            {
                Debug.LogErrorFormat("Trying to set {0} state but this state is already active", new object[] {gameState});
                return;
            }

            var target = _globalNetworkedStates.FirstOrDefault(targetState => targetState.GameStateType == gameState);
            if (target == null)
            {
                Debug.LogErrorFormat("Could not find state for GameState: {0} (Count: {1})", gameState,
                    _globalNetworkedStates.Count);
                return;
            }

            GameState = gameState;
            SetState(target);
        }

        /// <summary>
        /// A host returns early because its server side has already filled the list and entered a
        /// state. A pure client fills its list, then applies the value from the initial
        /// OnDeserialize. That path assigns the field without calling the hook, so the hook is
        /// called by hand here.
        /// </summary>
        public override void OnStartClient()
        {

            base.OnStartClient();

            if (this.isServer)
            {
                return;
            }

            _globalNetworkedStates.AddRange(this.GetStates(false));
            OnGameStateSyncVarChanged(_gameStateSyncVar);
        }

        [Client]
        void OnGameStateSyncVarChanged(GameStateType newGameState)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.CobraStateMachine::OnGameStateSyncVarChanged(Assets.Scripts.Types.GameStateType)' called on server");
                return;
            }

            //if we are a host then we have already changed state though the server call
            if (this.isServer)
            {
                return;
            }

            // Forced because the field may already hold newGameState after the initial read at
            // 537, and without force SetGlobalState would log an error and refuse.
            SetGlobalState(newGameState, true);
        }

        /// <summary>
        /// Called by the server to start the game server state
        /// </summary>
        [Server]
        void StartGameServer()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.CobraStateMachine::StartGameServer()' called on client");
                return;
            }

            GameState = GameStateType.StartingGameServer;
            var target = _globalNetworkedStates.FirstOrDefault(targetState => targetState.GameStateType == GameState);
            if (target == null)
            {
                Debug.LogErrorFormat("Could not find state for GameState: {0} (Count: {1})", GameState, _globalNetworkedStates.Count);
                return;
            }

            SetState(target);
        }

        #region "UNET RAW"

        private void UNetVersion()
        {
        }
        /// <summary>
        /// On a host the hook runs before the value is stored, and syncVarHookGuard stops it from
        /// re-entering. SetSyncVar then stores the value and sets dirty bit 1 so the next
        /// OnSerialize sends it.
        /// </summary>
        public GameStateType Network_gameStateSyncVar
        {
            get
            {
                return _gameStateSyncVar;
            }
            [param: System.Runtime.InteropServices.In] set
            {
                GameStateType value2 = value;
                ref GameStateType gameStateSyncVar = ref _gameStateSyncVar;
                uint dirtyBit = 1u;
                if (NetworkServer.localClientActive && !base.syncVarHookGuard)
                {
                    base.syncVarHookGuard = true;
                    OnGameStateSyncVarChanged(value);
                    base.syncVarHookGuard = false;
                }
                SetSyncVar(value2, ref gameStateSyncVar, dirtyBit);
            }
        }

        public override int GetNetworkChannel()
        {
            return 4;
        }

        /// <summary>
        /// With forceAll, used for the initial send, only the int is written with no mask.
        /// Otherwise a packed dirty mask is written, followed by the int if bit 1 is set. For
        /// example, mask 1 writes packed 1 then the state value, and mask 0 writes just 0. The
        /// result is true when this class wrote the value or the base class wrote something.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool result = default(bool);
            bool result2 = base.OnSerialize(writer, forceAll);
            if (forceAll)
            {
                writer.Write((int)_gameStateSyncVar);
                return true;
            }
            result = false;
            if ((base.syncVarDirtyBits & 1u) != 0)
            {
                if (!result)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    result = true;
                }
                writer.Write((int)_gameStateSyncVar);
            }
            if (!result)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return result || result2;
        }

        /// <summary>
        /// Mirrors OnSerialize in the same order. The initial read assigns the field directly
        /// without the hook. A delta read takes the mask and, if bit 1 is set, passes the value to
        /// the hook, so the field is written only when SetGlobalState reaches the GameState setter.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            if (initialState)
            {
                _gameStateSyncVar = (GameStateType)reader.ReadInt32();
                return;
            }
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 1) != 0)
            {
                OnGameStateSyncVarChanged((GameStateType)reader.ReadInt32());
            }
        }

        #endregion
    }
}
