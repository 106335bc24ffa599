using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;

using UnityEngine;

using Beebyte.Obfuscator;

using Newtonsoft.Json;


namespace Assets.Scripts.Weapons
{
    /// <summary>
    /// For weapons whose trigger spawns another object that either keeps doing stuff or follows the unit
    /// </summary>
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class BaseEmitterWeapon : BaseWeapon
    {
        /// <summary>
        /// The prefab that will spawn on charge or release
        /// </summary>
        [SerializeField]
        protected BaseActivator _baseActivatorPrefab;

        ///<summary>
        /// How long should the weapon emit for
        /// </summary>
        [SerializeField] [JsonProperty]
        protected float _emitDuration;

        /// <summary>
        /// The single tick time of the emitter
        /// </summary>
        [SerializeField] [JsonProperty]
        protected float _emitTick;

        /// <summary>
        /// Timer used for emit tick
        /// </summary>
        private float _tickTimer;

        #region Energy emission

        ///<summary>
        /// How long a single trail lasts after spawning
        /// </summary>
		[SerializeField] [JsonProperty]
        protected float _singleTrailLifeTime = 1f;

        protected BaseEmitterWeapon()
        {
        }

        #endregion

        /// <summary>
        /// If no activator prefab is assigned, the component removes itself and logs; otherwise it
        /// stays disabled so FixedUpdate does not run until FireWeapon enables it.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            if (_baseActivatorPrefab == null)
            {
                Destroy(this);
                Debug.LogError("BaseTrailWeapon with no BaseTrail Prefab");

                return;
            }

            enabled = false;
        }

        protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input)
        {
            // Cancels a pending StopEmit from an earlier trigger, so refiring restarts the full
            // emit duration instead of stopping early.
            CancelInvoke();
            Invoke("StopEmit", _emitDuration);

            // A zero timer makes the first FixedUpdate after enabling emit at once, then every
            // _emitTick seconds.
            _tickTimer = 0;
            enabled = true;
        }

        /// <summary>
        /// Update of the tick timer
        /// </summary>
        private void FixedUpdate()
        {
            // The timer is lowered on every instance, but only the server spawns activators; pure
            // clients return after the countdown.
            if (!CanEmit()) return;

        #pragma warning disable 162

            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            if (isClient && !isServer) return;

        #pragma warning restore 162

            // Spawning comes before the reset, so a zero or negative _emitTick spawns on every
            // fixed step while enabled.
            SpawnActivator();
            ResetTimer();
        }

        /// <summary>
        /// Reset timer to the emit tick time
        /// </summary>
        private void ResetTimer() { _tickTimer = _emitTick; }

        /// <summary>
        /// Lowers the timer by delta since the last frame
        /// </summary>
        private bool CanEmit()
        {
            // Time.deltaTime inside FixedUpdate gives the fixed timestep, so the countdown runs in
            // physics steps.
            _tickTimer -= Time.deltaTime;

            if (_tickTimer <= 0) return true;

            return false;
        }

        protected abstract void SpawnActivator();

        /// <summary>
        /// Called via Invoke() to stop emitting
        /// </summary>
        protected virtual void StopEmit() { enabled = false; }
    }
}
