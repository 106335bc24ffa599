/*
 * Runs the round clock as one synchronized int. The server sets it to the configured round time,
 * lowers it by one each second in a coroutine and raises TimeEndedOnServer at zero. Every client
 * receives the value through the sync hook and raises RemainingTimeChangedOnClient. Server writes
 * go through Network_RemainingTimeSyncVar, which marks the value dirty and, on a host, runs the
 * hook at once. OnSerialize and OnDeserialize carry the value over the wire.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// The round's clock. The server counts the configured round time down by whole seconds and
    /// announces when it runs out; clients hear each remaining second through the synced value.
    /// </summary>
    public class RoundTimeManager : NetworkBehaviour
    {
        [SyncVar(hook = "OnRemainingTimeSyncVarChanged")]
        public int RemainingTimeSyncVar;

        private Coroutine _timerCoroutine;

        public static RoundTimeManager Instance { get; private set; }

        public static event Action TimeEndedOnServer;
        public static event Action<int> RemainingTimeChangedOnClient;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Starts the count from the full round time; a running count starts over.
        /// </summary>
        [Server]
        public void StartTimer()
        {
            // Stopping first keeps two countdowns from lowering the value together, which would
            // run the clock at double speed.
            StopTimer();
            // Written through the property, not the field, so the value is marked dirty and sent.
            Network_RemainingTimeSyncVar = GlobalConfigManager.instance.RoundTime;
            // A round time of 0 or less skips the loop, so TimeEndedOnServer fires during this
            // call.
            _timerCoroutine = StartCoroutine(CountDown());
        }

        /// <summary>
        /// The count stops where it is, and the time left stays readable.
        /// </summary>
        [Server]
        public void StopTimer()
        {
            if (_timerCoroutine != null)
            {
                StopCoroutine(_timerCoroutine);
                _timerCoroutine = null;
            }
        }

        private IEnumerator CountDown()
        {
            while (RemainingTimeSyncVar > 0)
            {
                // WaitForSeconds follows scaled time, so a changed time scale changes how long one
                // second of the round lasts.
                yield return new WaitForSeconds(1f);
                // For example, a RoundTime of 3 sends 2, 1 and 0 about a second apart, and the
                // event then fires.
                Network_RemainingTimeSyncVar = RemainingTimeSyncVar - 1;
            }

            _timerCoroutine = null;
            if (TimeEndedOnServer != null)
            {
                TimeEndedOnServer();
            }
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            // The value in the spawn data does not run the hook.
            OnRemainingTimeSyncVarChanged(RemainingTimeSyncVar);
        }

        private void OnRemainingTimeSyncVarChanged(int remainingTime)
        {
            // The hook stores the value itself, because OnDeserialize hands a changed value to the
            // hook without assigning the field.
            RemainingTimeSyncVar = remainingTime;
            if (RemainingTimeChangedOnClient != null)
            {
                RemainingTimeChangedOnClient(remainingTime);
            }
        }

        #region "UNET RAW"

        public int Network_RemainingTimeSyncVar
        {
            get
            {
                return RemainingTimeSyncVar;
            }
            [param: System.Runtime.InteropServices.In] set
            {
                // On a host the hook runs here for the local client; the guard stops a nested
                // write through this property from running the hook again.
                if (NetworkServer.localClientActive && !base.syncVarHookGuard)
                {
                    base.syncVarHookGuard = true;
                    OnRemainingTimeSyncVarChanged(value);
                    base.syncVarHookGuard = false;
                }
                SetSyncVar(value, ref RemainingTimeSyncVar, 1u);
            }
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            if (forceAll)
            {
                // The full state for a newly spawned copy is the value alone, with no dirty mask,
                // and OnDeserialize reads it the same way.
                writer.WritePackedUInt32((uint)RemainingTimeSyncVar);
                return true;
            }
            bool result = false;
            if ((base.syncVarDirtyBits & 1u) != 0)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                writer.WritePackedUInt32((uint)RemainingTimeSyncVar);
                result = true;
            }
            if (!result)
            {
                // The mask is written even when nothing changed, because the reader always reads
                // the mask first.
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return result;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (initialState)
            {
                RemainingTimeSyncVar = (int)reader.ReadPackedUInt32();
                return;
            }
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 1) != 0)
            {
                OnRemainingTimeSyncVarChanged((int)reader.ReadPackedUInt32());
            }
        }

        #endregion
    }
}
