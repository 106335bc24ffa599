/*
 * Shares the server's time scale with clients and lets a client ask for a new scale from a UI
 * slider, but only when the shared configuration's debug mode is on. Slider changes are sent as a
 * command through the local player's proxy. On the server, SetServerTimeScale applies a scale and
 * writes it to the synced field. The field reaches clients through OnSerialize and OnDeserialize
 * and is applied by OnTimeScaleSyncVarChanged, which also refreshes the label and slider. Every
 * game state change on the server resets the scale to 1.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Assets.Scripts.Utils.Network
{
    /// <summary>
    /// A wrapper class for controlling the time scale management/UI 
    /// to work with the server.
    /// </summary>
    [NetworkSettings(sendInterval = 0.2f, channel = 4)]
    public class NetworkedTimeScaleUtility : NetworkBehaviour
    {
        private const string TIME_SCALE_TEXT_FORMAT = "Time Scale: {0}";

        /// <summary>
        /// The managers's single static instance.
        /// This value will be null if no instance is instantiated.
        /// </summary>
        public static NetworkedTimeScaleUtility Instance { get; private set; }

        [SerializeField, Tooltip("The TimeScale's text component")]
        private Text _timeScaleText;

        [SerializeField, Tooltip("The TimeScale slider component")]
        private Slider _timeScaleSlider;

        /// <summary>
        /// Dirty bit 1 in OnSerialize and OnDeserialize stands for this field.
        /// </summary>
        [SyncVar(hook = "OnTimeScaleSyncVarChanged")] private float _timeScaleSyncVar;

        private void Awake()
        {
            // A second instance, or any instance outside debug mode, removes only this component
            // and leaves Instance unchanged.
            if ((Instance != null && Instance != this) || !StaticConfigurationManager.SharedConfiguration.DebugMode)
            {
                Destroy(this);
                return;
            }

            Instance = this;
        }

        private void OnDestroy()
        {
            // OnStartServer subscribes to this static event; removing the handler keeps a
            // destroyed component from being called on later state changes.
            CobraStateMachine.GameStateChanged -= OnGameStateChanged;
        }

        private void OnGameStateChanged(GameStateType gameStateType)
        {
            // Any state change, whatever the new state, restores a scale of 1 on the server and,
            // through the synced field, on clients.
            SetServerTimeScale(1);
        }

        /// <summary>
        /// For listening for changes to the server's time scale
        /// </summary>
        [Client]
        private void OnTimeScaleSyncVarChanged(float timeScaleSyncVar)
        {
            // On clients this assignment is what updates the field, because OnDeserialize passes
            // the new value only to this hook.
            _timeScaleSyncVar = timeScaleSyncVar;

            TimeScaleManager.SetCanManipulateTimeScale(true, false);
            TimeScaleManager.SetTimeScale(_timeScaleSyncVar);

            // N2 gives two decimals, so a scale of 0.5 is shown as "Time Scale: 0.50".
            string value = Time.timeScale.ToString("N2");
            _timeScaleText.text = string.Format(TIME_SCALE_TEXT_FORMAT, value);

            // The slider is moved to the synced value only while it is not active, so a visible
            // slider keeps the position the user set.
            if (!_timeScaleSlider.IsActive())
                _timeScaleSlider.value = _timeScaleSyncVar;
        }

        /// <summary>
        /// Client's changed the time scale via the slider, so request the server
        /// bring this to reality
        /// </summary>
        [Client]
        private void RequestChangeTimeScale(float newTimeScale)
        {
            // The request is dropped when there is no local player, while the camera animator is
            // overriding, or when the game is not in the Running state.
            if (PlayerControllerClient.Me == null ||
                MonoSingleton<CameraManager>.instance.IsAnimatorOverriding ||
                CobraStateMachine.Instance.GameState != GameStateType.Running)
                return;

            PlayerControllerClient.Me.OwningProxy.CallCmdChangeTimeScale(newTimeScale);
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            // Applies the value received with the initial state, since the initial branch of
            // OnDeserialize does not call the hook.
            OnTimeScaleSyncVarChanged(_timeScaleSyncVar);

            _timeScaleSlider.onValueChanged.AddListener(RequestChangeTimeScale);
        }

        #region Server specific

        /// <summary>
        /// When the server starts, set the time scale sync var
        /// and listen for game state changes.
        /// </summary>
        public override void OnStartServer()
        {
            base.OnStartServer();
            // Seeds the field through the property so it is marked dirty and, on a host, the hook
            // also runs locally.
            Network_timeScaleSyncVar = Time.timeScale;
            CobraStateMachine.GameStateChanged += OnGameStateChanged;
        }

        /// <summary>
        /// Sets the current server time scale sync var.
        /// </summary>
        [Server]
        public void SetServerTimeScale(float newTimeScale)
        {
            TimeScaleManager.SetCanManipulateTimeScale(true, false);
            TimeScaleManager.SetTimeScale(newTimeScale);

            // Syncs Time.timeScale after the manager call rather than newTimeScale, so clients get
            // the scale the server actually has.
            Network_timeScaleSyncVar = Time.timeScale;
        }

        #endregion

        #region "UNET RAW"

        public float Network_timeScaleSyncVar
        {
            get
            {
                return _timeScaleSyncVar;
            }
            [param: System.Runtime.InteropServices.In] set
            {
                // When a local client runs alongside the server, the hook is called here so the
                // host's client applies the change; syncVarHookGuard keeps a nested set from
                // calling it again.
                if (NetworkServer.localClientActive && !base.syncVarHookGuard)
                {
                    base.syncVarHookGuard = true;
                    OnTimeScaleSyncVarChanged(value);
                    base.syncVarHookGuard = false;
                }
                // Stores the value and sets dirty bit 1 so the next OnSerialize sends it.
                SetSyncVar(value, ref _timeScaleSyncVar, 1u);
            }
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            // A full send writes only the value with no mask, matching the initialState branch of
            // OnDeserialize.
            if (forceAll)
            {
                writer.Write(_timeScaleSyncVar);
                return true;
            }
            bool result = false;
            // Otherwise the dirty mask comes first and the value follows only if bit 1 is set;
            // with nothing dirty, only the mask is written and false is returned.
            if ((base.syncVarDirtyBits & 1u) != 0)
            {
                if (!result)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    result = true;
                }
                writer.Write(_timeScaleSyncVar);
            }
            if (!result)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return result;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (initialState)
            {
                _timeScaleSyncVar = reader.ReadSingle();
                return;
            }
            // Reads the mask written by OnSerialize; a value follows only when bit 1 is set.
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 1) != 0)
            {
                OnTimeScaleSyncVarChanged(reader.ReadSingle());
            }
        }

        #endregion
    }
}
