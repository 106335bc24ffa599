/*
 * Base component for a unit's ability, covering charging, activation gating, capacity, camera zoom
 * and sound. Each Tick advances charging for a held charge-release ability, recharges the attached
 * Cooldown and the capacity pool, and then runs the subclass hook. Ordinary abilities activate
 * through TryActivate, which checks rampup, cooldown and capacity. Charge-release abilities
 * activate through SetIsHolding when the hold ends. Both paths, and ForceActivate, end in
 * ActivationFlow, which spends capacity and runs the subclass ActivateLogic. Owner, network
 * identity and Cooldown are looked up lazily from the hierarchy, and the Activated, Deactivated
 * and RampupRatioChanged events report state to listeners.
 */
using System;
using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using MideRel.Extensions;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Abilities
{
    /// <summary>
    /// OptIn means only members marked JsonProperty are serialized. RequireComponent keeps a
    /// Cooldown on the same GameObject, so the lazy Cooldown lookup finds one.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn), Skip]
    [RequireComponent(typeof(Cooldown))]
    public abstract class BaseAbility : MonoBehaviour, IResource<AbilityType>
    {
        /// <summary>
        /// ZoomOut multiplies the ability range by this to get a camera distance; a range of 8 asks
        /// for a distance of 24 before clamping.
        /// </summary>
        private const float RangeToZoomModifier = 3f;
        
        /// <summary>
        /// Raised every held tick for a charge-release ability, on each rampup step of an ordinary
        /// ability, and once per ordinary activation in ActivationFlow.
        /// </summary>
        public event Action Activated;
        /// <summary>
        /// Raised on hold release, when NoActivation follows an activation, and on owner death; it
        /// also clears IsCurrentlyActive and, on clients, runs DeactivateClientEffects.
        /// </summary>
        public event Action Deactivated;
        public event Action ActivatedClientEffects;
        /// <summary>
        /// Receives rampup progress clamped to 0..1 from the AccumelatedRampupTime setter, and 0
        /// when the owner dies.
        /// </summary>
        public event Action<float> RampupRatioChanged;

        [JsonProperty, Tooltip("The type of this ability (to be recognized throughout our logic)")]
        [SerializeField] private AbilityType _type;

        [SerializeField, JsonProperty]
        [Tooltip("Whether this skill is flagged as an ultimate ability")]
        private bool _isUltimate;

        /// <summary>
        /// Subclasses may override this; LagCompensateAction skips compensation when it is false.
        /// </summary>
        protected virtual bool ShouldLagCompensate
        {
            get { return _shouldLagCompensate; }
        }

        [JsonProperty, Tooltip("How should we sync this ability's activation over the network")]
        [SerializeField]
        private AbilitySyncType _abilitySyncType;

        /// <summary>
        /// Together with a rampup time above 0, this makes the ability charge-release: holding
        /// charges it and releasing fires it.
        /// </summary>
        [Tooltip("Is this ability a hold and release ability")]
        [SerializeField, JsonProperty]
        public bool IsHoldRelease;

        /// <summary>
        /// For ordinary abilities, activation waits until accumulated rampup reaches this. For
        /// charge-release abilities, the hold must reach it before release fires.
        /// </summary>
        [JsonProperty, Tooltip("The time it takes for the weapon to ramp up before it actually fires. 0 = immediate")]
        [SerializeField, Range(0, 5)]
        private float _rampupTime;

        [JsonProperty, Tooltip("Whether we should spawn the ability's AbilityModel from the resource folder")]
        [SerializeField]
        private bool _modelEnabled = true;

        /// <summary>
        /// When unset, Awake parents the model to this ability's own transform.
        /// </summary>
        [Tooltip("The container to place the ability model in")]
        [SerializeField] private Transform _modelContainer;
        
        public BaseAbilityModel BaseAbilityModel { get; private set; }

        [Tooltip("Name of the resource file to load the image for the ability's button"), SerializeField, JsonProperty]
        private AbilityImageType _buttonImage = AbilityImageType.BarrelFire;

        [SerializeField, JsonProperty, Range(0, 100)]
        [Tooltip("The force this ability has on death ragdoll physics (Visual only)")]
        private float _ragdollForceMultiplier;

        [JsonProperty, Tooltip("The additive force to apply on ragdoll physics if multiplier is greater than 0 (Visual only)")]
        [SerializeField] private Vector3 _ragdollForceAdd = Vector3.zero;
        
        public float MaximumCapacity
        {
            get { return _maximumCapacity; }
        }

        public float CurrentCapacity
        {
            get { return _currentCapacity; }
            set { _currentCapacity = value; }
        }

        public bool ShouldTryToShowLocalPlayerRange
        {
            get { return _shouldTryToShowLocalPlayerRange; }
        }

        /// <summary>
        /// The setter raises RampupRatioChanged on every write; 0.3 accumulated of a 0.6 rampup
        /// reports 0.5.
        /// </summary>
        private float AccumelatedRampupTime
        {
            get { return _accumelatedRampupTime; }
            set
            {
                _accumelatedRampupTime = value;
                RampupRatioChanged.SafeInvoke(Mathf.Clamp01(_accumelatedRampupTime / _rampupTime));
            }
        }

        [SerializeField]
        [Tooltip("Should we attempt to show range indication on the ability for the local player"), JsonProperty]
        private bool _shouldTryToShowLocalPlayerRange = true;
        
        /// <summary>
        /// Each activation spends one unit, and TryProgressActivationLogic requires at least one
        /// whole unit.
        /// </summary>
        [JsonProperty, Tooltip("The maximum capacity this weapon has (0 = capacity disabled)")]
        [SerializeField, Range(0, 200)]
        private float _maximumCapacity;

        [SerializeField, JsonProperty, Range(0.01f, 50f)]
        [Tooltip("If has capacity, how much capacity is recharged every second")]
        private float _capacityRechargePerSecond = 10f;

        /// <summary>
        /// When capacity drops below 1, ActivationFlow sets it to minus this times the recharge
        /// rate, so recharge spends this many seconds just getting back to zero.
        /// </summary>
        [Tooltip("If has capacity, how much time should the ability be \"down\" if the player uses it fully")]
        [SerializeField, JsonProperty, Range(0.01f, 50f)]
        private float _capacityDepletedDownTime = 1f;
        
        [SerializeField]
        [Tooltip("Should we try to apply lag compensation on this ability on the server? (Child classes might hard override this)")]
        private bool _shouldLagCompensate;
        
        public int Level { get; private set; }
        
        public float RagdollForceMultiplier
        {
            get { return _ragdollForceMultiplier; }
        }

        public Vector3 RagdollForceAdd
        {
            get { return _ragdollForceAdd; }
        }

        public bool IsUltimate
        {
            get { return _isUltimate; }
        }

        /// <summary>
        /// Marks that activation or charging has started. This limits zoom-out to once per
        /// activation and makes NoActivation raise Deactivated only after something was activated.
        /// </summary>
        private bool _isActivated;
        private float _accumelatedRampupTime;
        private RangeIndicator _rangeIndicator;
        private float _currentCapacity;
        private AbilitySoundHandler _abilitySoundHandler;

        public virtual float SoundVolumeMultiplier
        {
            get { return SoundManager.instance.AbilitySoundMultiplier;}
        }

        /// <summary>
        /// Derived from the Cooldown's current and total time through AbilityUtil.
        /// </summary>
        protected float ActiveTime
        {
            get { return AbilityUtil.CalculateActiveTime(Cooldown.CurrentCooldown, Cooldown.CooldownTime); }
        }

        public AbilitySyncType AbilitySyncType
        {
            get { return _abilitySyncType; }
        }

        public AbilityImageType ButtonImage
        {
            get { return _buttonImage; }
        }
        
        private NetworkIdentity _owningNetworkIdentity;
        /// <summary>
        /// Found lazily from the parents. If the lookup finds nothing, it destroys this component
        /// and returns null.
        /// </summary>
        protected NetworkIdentity OwningNetworkIdentity
        {
            // ReSharper disable once ConvertPropertyToExpressionBody
            get
            {
                if (_owningNetworkIdentity == null)
                {
                    _owningNetworkIdentity = TryGetOwningNetworkIdentity();
                }
                
                return _owningNetworkIdentity;
            }
            private set
            {
                _owningNetworkIdentity = value;
            }
        }

        public bool IsAutomatedUnit { get; private set; }

        private BaseUnit _owningBaseUnit;
        public BaseUnit OwningBaseUnit
        {
            get
            {
                // Unity's overloaded equality makes this false once the component is destroyed, so
                // transform is not touched on a destroyed object.
                if (_owningBaseUnit == null && this != null)
                {
                    _owningBaseUnit = transform.GetComponentInParents<BaseUnit>();
                }
                return _owningBaseUnit;
            }
            private set
            {
                _owningBaseUnit = value;
            }
        }

        private Cooldown _cooldown;
        public Cooldown Cooldown
        {
            get
            {
                if (_cooldown == null)
                {
                    _cooldown = GetComponent<Cooldown>();
                }
                return _cooldown;
            }
        }

        /// <summary>
        /// Set true in ActivationFlow and cleared by the handler that SetupAbilityDeactivationCheck
        /// attaches to Deactivated.
        /// </summary>
        public bool IsCurrentlyActive { get; protected set; }

        private bool _isHolding;
        public bool IsHolding
        {
            get { return _isHolding; }
        }

        /// <summary>
        /// OnHoldStatusChanged runs only on an actual change and before the field is updated, so
        /// overrides still read the previous IsHolding.
        /// </summary>
        public void SetIsHolding(bool isHolding, bool isFirstExecution, PlayerInputCommandInput inputMessage)
        {
            if (_isHolding != isHolding)
            {
                OnHoldStatusChanged(isHolding, isFirstExecution, inputMessage);
            }

            _isHolding = isHolding;
        }

        private bool IsChargeReleaseWeapon => IsHoldRelease && _rampupTime > 0;
        
        /// <summary>
        /// Reads the global network flag, while isServer reads the owning NetworkIdentity.
        /// </summary>
        protected bool isClient
        {
            get { return WelrenexNetworkManager.IsClient; }
        }
        
        protected bool isServer
        {
            get { return OwningNetworkIdentity.isServer; }
        }

        protected bool isMine
        {
            get { return OwningBaseUnit != null && OwningBaseUnit.IsMine; }
        }

        /// <summary>
        /// When set, TryPlaySound forwards to this ability instead of using this component's own
        /// sound handler.
        /// </summary>
        public BaseAbility OwningAbility { get; private set; }

        protected bool DidActiveTimeJustPassed(float activeTimeToCheck)
        {
            return AbilityUtil.DidTimeJustPass(activeTimeToCheck, Cooldown.CurrentCooldown, Cooldown.CooldownTime);
        }
        
        public void BindToRangeIndicator(RangeIndicator rangeIndicator)
        {
            _rangeIndicator = rangeIndicator;
        }

        /// <summary>
        /// Does nothing until BindToRangeIndicator has supplied an indicator.
        /// </summary>
        protected void SetRangeIndicatorForcfullyActive(bool isActive)
        {
            if (_rangeIndicator == null)
            {
                return;
            }
            _rangeIndicator.SetForcefullyActivateState(isActive);
        }

        /// <summary>
        /// GetComponentsInChildren includes inactive objects and this component itself, so every
        /// nested ability gets the same level. Capacity is refilled only for this component.
        /// </summary>
        public void Init(int level)
        {
            Level = level;
            _currentCapacity = _maximumCapacity;
            
            var childAbilities = gameObject.GetComponentsInChildren<BaseAbility>(true);
            foreach (var ability in childAbilities)
            {
                ability.Level = level;
            }
        }
        
        protected virtual void OnHoldStatusChanged(bool isHolding, bool isFirstExecution, PlayerInputCommandInput inputMessage)
        {
            TryHandleChargeReleaseWeaponStoppedHolding(isHolding, isFirstExecution, inputMessage);
        }

        /// <summary>
        /// Pressing starts the zoom-out. Releasing stops the zoom on clients, clears the active
        /// state and raises Deactivated, then fires only if the charge is complete. With a 1.0 s
        /// rampup, releasing at 0.7 s fires nothing and leaves 0.7 accumulated.
        /// </summary>
        private void TryHandleChargeReleaseWeaponStoppedHolding(bool isHolding, bool isFirstExecution, PlayerInputCommandInput inputMessage)
        {
            // Activate on first execution after hold, since _accumelatedRampupTime is implicitly checked.
            if (!IsChargeReleaseWeapon)
            {
                return;
            }

            if (isHolding)
            {
                TryZoomOutToAbilityRange();
                return;
            }

            // Client-only
            if (isClient)
            {
                StopZoom();
            }

            // Stop showing effects, regardless of charge
            _isActivated = false;
            Deactivated.SafeInvoke();
            
            // Reads the backing field, so this check raises no ratio event.
            if (_accumelatedRampupTime < _rampupTime)
            {
                return;
            }

            // Reset validation
            _accumelatedRampupTime = 0.0f;
            
            // Safe to activate, is charge complete
            ActivationFlow(isFirstExecution, inputMessage);
        }
        
        /// <summary>
        /// Somewhere in the tick logic of the ability, where activation has been approved.
        /// Ensure to call this AFTER the activation logic.
        /// </summary>
        protected void LagCompensateAction(PlayerInputCommandInput input, CobraLagCompensationManager.LagCompensationLogicDelegate lagCompensationLogic, float addedDelay = 0.0f)
        {
            if (lagCompensationLogic == null)
            {
                return;
            }
            
            // Without a server-side human player and an input command, the logic still runs once
            // with false, and no compensation is applied.
            if (OwningBaseUnit == null
                || !isServer
                || !ShouldLagCompensate
                || OwningBaseUnit.PlayerController == null
                || OwningBaseUnit.PlayerController.ServerController == null
                || OwningBaseUnit.PlayerController.ServerController.IsBot
                || input == null)
            {
                lagCompensationLogic.Invoke(false);
                return;
            }

            // Army units use the Army meta type, and all others pass 0.
            CobraLagCompensationManager.ApplyLagCompensation(OwningBaseUnit.IsArmy ? UnitMetaType.Army : 0,
                input, lagCompensationLogic, addedDelay);
        }

        /// <summary>
        /// The owning human client's ping in seconds, measured on the server; bots, clients and
        /// missing connections give 0.
        /// </summary>
        protected float GetActivationRemoteDelay()
        {
            if (OwningBaseUnit == null || !isServer
                || OwningBaseUnit.PlayerController == null
                || OwningBaseUnit.PlayerController.ServerController == null)
            {
                return 0;
            }

            PlayerControllerServer serverController = OwningBaseUnit.PlayerController.ServerController;
            if (serverController.IsBot || serverController.connectionToClient == null)
            {
                return 0;
            }

            return NetworkUtil.GetPingInSeconds(serverController.connectionToClient);
        }
        
        protected int GetActivationRemoteDelayFrames()
        {
            float pingInSeconds = GetActivationRemoteDelay();
            // Rounds up to whole fixed steps; a 0.05 s ping at a 0.02 s fixed step is 2.5, giving
            // 3 frames.
            return Mathf.CeilToInt(pingInSeconds / Time.fixedDeltaTime);
        }
        
        /// <summary>
        /// Forceful activation that will ignore cooldown, toggles, and will do it immediately
        /// </summary>
        public void ForceActivate(bool isFirstExecution = true, PlayerInputCommandInput input = null)
        {
            // Sets CurrentCooldown to CooldownTime and goes straight to ActivationFlow, skipping
            // the rampup, cooldown and capacity gates. ActivationFlow still spends capacity.
            Cooldown.CurrentCooldown = Cooldown.CooldownTime;
            ActivationFlow(isFirstExecution, input);
        }

        public void OverrideOwner(BaseUnit newOwner, bool isAutomatedUnit = false)
        {
            OwningBaseUnit = newOwner;
            IsAutomatedUnit = isAutomatedUnit;
        }
        
        public void OverrideOwningNetworkIdentity(NetworkIdentity newNetworkIdentity)
        {
            OwningNetworkIdentity = newNetworkIdentity;
        }

        public void SetOwningAbility(BaseAbility owningAbility)
        {
            OwningAbility = owningAbility;
        }
        
        protected virtual void Awake()
        {
            if (_modelEnabled)
            {
                // The model is looked up by this ability's Type. Its local transform is then reset
                // so it sits at the container's origin.
                BaseAbilityModel = GameResourceManager.AbilityModelResourceManager.Instantiate(Type);
                if (BaseAbilityModel != null)
                {
                    BaseAbilityModel.transform.SetParent(_modelContainer == null ? transform : _modelContainer);
                    BaseAbilityModel.transform.localPosition = Vector3.zero;
                    BaseAbilityModel.transform.localRotation = Quaternion.identity;
                    BaseAbilityModel.transform.localScale = Vector3.one;
                }
            }
            
            // Client visuals are torn down whenever Deactivated is raised.
            if (WelrenexNetworkManager.IsClient)
            {
                Deactivated += DeactivateClientEffects;
            }
        }

        /// <summary>
        /// Runs only on clients. Nested abilities forward to their OwningAbility, a missing handler
        /// plays nothing, and an unknown type throws.
        /// </summary>
        protected void TryPlaySound(AbilitySoundType type, float autoStopLoopDuration = 0)
        {
            if (!isClient)
            {
                return;
            }
            
            if (OwningAbility != null)
            {
                OwningAbility.TryPlaySound(type);
                return;
            }

            if (_abilitySoundHandler == null)
            {
                return;
            }

            switch (type)
            {
                case AbilitySoundType.OneShot:
                    _abilitySoundHandler.PlayOneShotClip();
                    break;
                case AbilitySoundType.StartLoop:
                    _abilitySoundHandler.StartLoopSequence(autoStopLoopDuration);
                    break;
                case AbilitySoundType.EndLoop:
                    _abilitySoundHandler.StopLoopSequence();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
        
        protected virtual void Start()
        {
            // Abilities must sit under an owner, so an unparented one logs and destroys itself.
            if (transform.parent == null)
            {
                Debug.LogError("BaseAbility is expected to be nested under owner parent!", gameObject);
                Destroy(this);
                return;
            }
            
            // Runs before the composite check, so every ability, nested or not, clears
            // IsCurrentlyActive on Deactivated.
            SetupAbilityDeactivationCheck();

            var compositeAbility = transform.GetComponentInParents<CompositeAbility>();
            // Abilities under a CompositeAbility stop here, so they set up no death hook and fetch
            // no sound handler in this method.
            if (compositeAbility)
            {
                return;
            }
            
            OwningNetworkIdentity = TryGetOwningNetworkIdentity();
            if (OwningNetworkIdentity == null)
            {
                return;
            }
            
            if (OwningBaseUnit == null)
            {
                OwningBaseUnit = transform.GetComponentInParents<BaseUnit>();
            }

            if (OwningBaseUnit != null)
            {
                var damageable = OwningBaseUnit.Damageable;
                if (damageable == null)
                {
                    Debug.LogErrorFormat("BaseAbility with OwningBaseUnit.Damageable is null! Unit: {0}, Name: {1}", OwningBaseUnit.Type, OwningBaseUnit.PlayerName);
                }
                else
                {
                    // On owner death, resets the charge display and raises Deactivated so
                    // listeners clear their effects.
                    damageable.Died += (_) =>
                    {
                        RampupRatioChanged.SafeInvoke(0);
                        Deactivated.SafeInvoke();
                    };
                }
            }
            
            _abilitySoundHandler = GetComponent<AbilitySoundHandler>();
        }

        protected virtual void SetupAbilityDeactivationCheck()
        {
            Deactivated += () =>
            {
                IsCurrentlyActive = false;
            };
        }

        /// <summary>
        /// When no parent NetworkIdentity exists, it logs, destroys this component and returns
        /// null.
        /// </summary>
        private NetworkIdentity TryGetOwningNetworkIdentity()
        {
            NetworkIdentity component = transform.GetComponentInParents<NetworkIdentity>();
            if (component == null)
            {
                Debug.LogError("BaseAbility is expected to be nested under NetworkIdentity!", gameObject);
                Destroy(this);
            }

            return component;
        }

        /// <summary>
        /// Charging runs first, then the cooldown and capacity recharge, and the subclass tick
        /// comes last.
        /// </summary>
        public void Tick(bool isFirstExecution)
        {
            TryChargeHeldChargeReleaseWeapon();

            Cooldown.ManualRechargeTick();
            TryIncreaseCapacity();

            InternalTick(isFirstExecution);
        }

        private void TryChargeHeldChargeReleaseWeapon()
        {
            // We don't manage weapons that are not charge
            if (!IsChargeReleaseWeapon)
            {
                return;
            }

            if (!IsHolding)
            {
                return;
            }

            // Applies a Speed modifier of 1f lasting two fixed steps. Since it is refreshed every
            // held tick, it runs out shortly after release.
            OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.Speed, Time.fixedDeltaTime * 2, 1f);

            // TryProgressActivationLogic happens somewhere else
            _isActivated = true;

            // For charge-release abilities TryHandleRampup always accumulates and returns false,
            // so Activated is raised on every held tick.
            if (!TryHandleRampup())
            {
                Activated.SafeInvoke();
            } 
        }

        private void TryIncreaseCapacity()
        {
            // Recharge stops at the maximum. With capacity disabled, current and maximum are both
            // 0, so it never grows.
            if ((IsCurrentlyActive && _maximumCapacity <= 0) || _currentCapacity >= _maximumCapacity)
            {
                return;
            }

            // From a depleted value of -10 at 10 per second, capacity takes one second to reach 0
            // and another 0.1 s to reach 1, the amount needed to activate.
            _currentCapacity = Mathf.Min(_currentCapacity + (_capacityRechargePerSecond * Time.deltaTime), _maximumCapacity);
        }

        // Left for compatabilities reasons for now
        protected virtual void InternalTick(bool isFirstExecution)
        {
            
        }

        /// <summary>
        /// Charge-release abilities always return false here, because they fire through
        /// SetIsHolding on release.
        /// </summary>
        public virtual bool TryActivate(bool isFirstExecution, PlayerInputCommandInput input = null)
        {
            // We activate charge release weapons on input
            if (IsChargeReleaseWeapon)
            {
                return false;
            }

            if (!TryProgressActivationLogic())
            {
                return false;
            }
            
            ActivationFlow(isFirstExecution, input);
            
            return true;
        }

        private bool TryProgressActivationLogic()
        {
            // Charge release weapons will not trigger the zoom out until they are fully charged
            if (!_isActivated)
            {
                // Only the first attempt after a deactivation starts the zoom-out.
                TryZoomOutToAbilityRange();
            }
            
            _isActivated = true;
            // While rampup is still filling, Activated is raised and activation is refused.
            if (!TryHandleRampup())
            {
                Activated.SafeInvoke();
                return false;
            }
            
            if (!Cooldown.TryActivate())
            {
                return false;
            }

            // Needs at least one whole unit of capacity; 0.6 is refused.
            if (_maximumCapacity > 0 && _currentCapacity < 1)
            {
                return false;
            }

            return true;
        }
        
        private void TryZoomOutToAbilityRange()
        {
            // Zooms only on a client, for the local player's own unit when it is not automated.
            if (!isClient || !isMine || IsAutomatedUnit || OwningBaseUnit == null)
            {
                return;
            }
            float range = AbilityUtil.GetAbilityRange(this);
            ZoomOut(range)   ;
        }

        /// <summary>
        /// Returns true when the rampup is done and otherwise adds this frame's time. With a 0.5 s
        /// rampup at 0.02 s per frame, the 26th call returns true.
        /// </summary>
        private bool TryHandleRampup()
        {
            if (!IsChargeReleaseWeapon)
            {
                // For charge-release abilities this short-circuit is skipped, so rampup always
                // accumulates and never reports ready here.
                if (_rampupTime <= 0 || AccumelatedRampupTime >= _rampupTime)
                {
                    return true;
                }
            }

            AccumelatedRampupTime = Mathf.Clamp(AccumelatedRampupTime + Time.deltaTime, 0, _rampupTime);
            return false;
        }

        /// <summary>
        /// Called when the ability gets no activation input. It decays the rampup, and if something
        /// was activated it stops the zoom on clients and raises Deactivated.
        /// </summary>
        public virtual void NoActivation(bool isFirstExecution)
        {
            DecreamentRampupTime(isFirstExecution);
            if (!_isActivated)
            {
                return;
            }

            if (isClient)
            {
                StopZoom();
            }
            _isActivated = false;
            Deactivated.SafeInvoke();
        }
        
        private void DecreamentRampupTime(bool isFirstExecution)
        {
            // Decays only on the first execution and only while some charge remains.
            if (!isFirstExecution || AccumelatedRampupTime <= 0)
            {
                return;
            }
            
            AccumelatedRampupTime = Mathf.Clamp(AccumelatedRampupTime - Time.deltaTime, 0, _rampupTime);
        }

        private void ActivationFlow(bool isFirstExecution, PlayerInputCommandInput input)
        {
            // Spends one unit of capacity. With capacity 1.4, a downtime of 1 and a recharge of
            // 10, the result 0.4 is below 1, so capacity becomes -10.
            if (_maximumCapacity > 0)
            {
                _currentCapacity--;
                if (_currentCapacity < 1 && _capacityDepletedDownTime > 0)
                {
                    _currentCapacity = -(_capacityDepletedDownTime * _capacityRechargePerSecond);
                }
            }

            IsCurrentlyActive = true;
            ActivateLogic(isFirstExecution, input);
            // Charge-release abilities already raised Activated while held, so it is not raised
            // again here.
            if (!IsChargeReleaseWeapon)
            {
                Activated.SafeInvoke();
            }
            
            // Sound and client visuals run only on the first execution of an activation.
            if (isFirstExecution && isClient)
            {
                TryPlaySound(AbilitySoundType.OneShot);
                
                ActivateClientEffects(input);
                ActivatedClientEffects.SafeInvoke();
            }
        }

        protected void StopZoom()
        {
            CameraManager.instance.StopOverrideZoom();
        }

        protected void ZoomOut(float amount)
        {
            // Distances under the camera minimum are ignored, and larger ones are capped at the
            // maximum.
            amount *= RangeToZoomModifier;
            float min = CameraManager.instance.CurrentCameraData.MinimumCameraDistance;
            if (amount < min)
            {
                return;
            }
            
            amount = Mathf.Min(CameraManager.instance.CurrentCameraData.MaximumCameraDistance, amount);
            CameraManager.instance.StartOverrideZoom(amount, OwningBaseUnit.Damageable);
        }

        protected abstract void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input);
        protected abstract void ActivateClientEffects(PlayerInputCommandInput input);
        
        public virtual void StopLogic(bool isFirstExecution) {}
        
        protected virtual void DeactivateClientEffects()
        {
            
        }

        /// <summary>
        /// Clears all events so destroyed abilities keep no subscribers and raise nothing.
        /// </summary>
        private void OnDestroy()
        {
            Activated = null;
            ActivatedClientEffects = null;
            Deactivated = null;
            RampupRatioChanged = null;
        }

        public AbilityType Type
        {
            get { return _type; }
        }
    }
}
