/*
 * Provides an abstract networked game unit that combines ability registration, per-command input
 * simulation, timed status states and client-side visuals. The server instantiates abilities,
 * records each one in a synced metadata list and publishes an ability-count SyncVar. Clients
 * replay that list through RegisterAbility until their local count equals the SyncVar, then bind
 * the model and raise AllAbilitiesRegistered. Each input command enters through HandleInput, which
 * seeds the deterministic random, ticks abilities and then runs Tick for friction, modifiers,
 * artillery, auto-aim, ability activation, rotation and movement. Shield, stun and airborne
 * changes are kept as UnitState entries by the server and applied on clients through
 * UnitStateChangedCalled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Abilities;
using Assets.Scripts.Abilities.Simple_Attributes;
using Assets.Scripts.Analytics.Events.Data;
using Assets.Scripts.Bonus;
using Assets.Scripts.FX;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.SyncLists;
using Assets.Scripts.Networking.V2;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Serialization;
using Assets.Scripts.Server;
using Assets.Scripts.Spectating;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Units;
using Assets.Scripts.Units.Network;
using Assets.Scripts.Units.Network.Remote;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using Assets.Scripts.Weapons.Utils;
using Beebyte.Obfuscator;
using BehaviorDesigner.Runtime;
using Newtonsoft.Json;
using MideRel.Extensions;
using SRF;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

/// <summary>
/// RequireComponent guarantees the Damageable that Awake fetches and subscribes to without a null
/// check. With MemberSerialization.OptIn, Json.NET writes only the fields marked JsonProperty, such
/// as _type, the speed and velocity tuning values and the canvas flags. In UNet, sendInterval sets
/// how often SyncVar changes are sent, here at most once per second.
/// </summary>
[Skip]
[JsonObject(MemberSerialization.OptIn)]
[RequireComponent(typeof(Damageable))]
[NetworkSettings(sendInterval = 1f)]
public abstract class BaseUnit : CobraNetworkBehaviour, IResource<UnitType>, IBonusHandler, ISpectateable,
	IHasUiElements
{
	/// <summary>
	/// The parameter order is freezeTime before freezeAmount, while RegisterFrozeEnemy takes them
	/// the other way round and swaps them when raising the event.
	/// </summary>
	public delegate void FrozeEnemyDelegate(BaseUnit target, BaseAbility baseAbility, float freezeTime,
		float freezeAmount);

	public delegate void DurationDelegate(BaseUnit target, BaseAbility baseaAbility, float duration);

	/// <summary>
	/// Receives the unit's TimeAlive, in seconds since Awake, when OnInternalDestroy raises
	/// Destroyed.
	/// </summary>
	public delegate void UnitDestroyed(float timePlayed);

	/// <summary>
	/// didAdd is true when the state was appended to the server list and false when a matching
	/// entry was removed.
	/// </summary>
	public delegate void UnitStateChangedDelegate(bool didAdd, UnitState state);

	/// <summary>
	/// Value handed to the DamageReceived aura effect by Shield and SetShieldedBy;
	/// HandleShieldRemoval takes it off only once no Shielded or ShieldedBy state remains.
	/// </summary>
	private const float ShieldReceivingDamage = 0.3f;
	/// <summary>
	/// Seconds TryBeginSpectating waits before starting spectating, applied only for the Monster
	/// spectating type.
	/// </summary>
	private const float DeathDelayBeforeSpectating = 1.5f;
	/// <summary>
	/// Together with MaximumCooldownRatio, this bounds SetAbilityCooldownRatio: a requested 0
	/// becomes 0.01 and a requested 25 becomes 10.
	/// </summary>
	private const float MinimumCooldownRatio = 0.01f;
	private const float MaximumCooldownRatio = 10f;
	/// <summary>
	/// Resources folder prefix; SetupUnitCanvas appends the prefab name, giving
	/// "UI/MonsterUnitCanvas" or "UI/ArmyUnitCanvas".
	/// </summary>
	private const string UNIT_CANVAS_PREFAB_PATH = "UI/";

	/// <summary>
	/// Drives the monster, minion and army checks, model loading, canvas choice and spawn
	/// animation.
	/// </summary>
	[SerializeField] [JsonProperty] private UnitType _type;

	/// <summary>
	/// Parent of the loaded model and the default follow target of the unit canvas.
	/// </summary>
	[SerializeField] private Transform _modelPosition;

	[Tooltip("A transform located at the top of the unit's mesh")] [SerializeField]
	private Transform _topPivot;

	/// <summary>
	/// Awake records its starting local position; artillery mode moves it to the crosshair on the
	/// client, and leaving artillery mode resets it to the local origin.
	/// </summary>
	[SerializeField] protected Transform CameraFollowTransform;

	/// <summary>
	/// List position is the ability index: FireType values are cast to it for activation, and the
	/// same byte index is sent in TargetSpawnCountChanged. RegisterAbility appends, so any entries
	/// set in the inspector count towards the total compared with _abilityCountSyncVar.
	/// </summary>
	[Tooltip("Any static abilities to place first on the unit. Any dynamic abilities will be added afterwards")]
	[SerializeField]
	private List<BaseAbility> _abilities;

	[Tooltip("The screen space offset that should be applied to this unit's unit canvas")]
	[JsonProperty]
	[SerializeField]
	private Vector3 _uiOffset;

	/// <summary>
	/// HandleSpawnLock adds GetSpawnDelay to this value to get the length of the spawn lock.
	/// </summary>
	[Tooltip("How long should we lock movement and ability input after this unit's spawn")]
	[Range(0f, 20f)]
	[SerializeField]
	[JsonProperty]
	private float _spawnInputLockDuration;

	/// <summary>
	/// This prefab and the remote one are instantiated and spawned on the server only on the first
	/// BindToPlayerController call.
	/// </summary>
	[SerializeField] private LocalNetworkedUnit _localNetworkedUnitPrefab;

	[SerializeField] private RemoteNetworkedUnit _remoteNetworkedUnitPrefab;

	/// <summary>
	/// Kept on the server and moved each first execution in SetViewArea; on a pure client
	/// OnStartClient destroys this component.
	/// </summary>
	[SerializeField] private PlayerNetworkViewArea _networkViewArea;

	[Tooltip("The blob shadow of this unit")] [SerializeField]
	private BlobShadow _blobShadow;

	/// <summary>
	/// Any value above zero switches rotation to the lerped path and movement to forward-only while
	/// input is present.
	/// </summary>
	[Tooltip(
		"The turn speed applied to this unit, 0 = immediate (no lerp), any other value will lerp angle from current to target in defined speed.\nThe turn speed parameter is a multiplier, meaning that higher the value the faster the lerp towards the target angle")]
	[Range(0f, 400f)]
	[JsonProperty]
	[SerializeField]
	private float _rotationTurnSpeed;

	[SerializeField] private AudioClip _deathAudioClip;

	/// <summary>
	/// Timed and aura modifiers ticked once per Tick and queried for input locks, speed, freeze,
	/// rotation lock, boosters and damage received.
	/// </summary>
	private readonly UnitTemporalStatModifiers _temporalStatModifiers = new UnitTemporalStatModifiers();
	/// <summary>
	/// Changed on the server only through ChangeUnitState and on pure clients through
	/// UnitStateChangedCalled. The same type may appear more than once, one entry per application.
	/// </summary>
	private readonly List<UnitState> _unitStates = new List<UnitState>();
	/// <summary>
	/// Filled by the server once per registered ability; pure clients replay each entry through
	/// AbilityRegisteredOnClient.
	/// </summary>
	private readonly AbilityMetaDataSyncList _abilitiesMetaData = new AbilityMetaDataSyncList();

	/// <summary>
	/// Converted into _calculatedMovementSpeed by DynamicVariableManager in Start and in
	/// OverrideBaseMovementSpeedMultiplier.
	/// </summary>
	[Range(0f, 30f)]
	[JsonProperty]
	[SerializeField]
	[Tooltip("Speed multiplier of unit by the base speed")]
	private float _baseMovementSpeedMultiplier = 1f;

	[JsonProperty] [SerializeField] protected float CameraFollowDistanceMultiplier = 5;
	/// <summary>
	/// Fraction of forced velocity removed per tick: at 0.2 each tick keeps 80 percent.
	/// </summary>
	[JsonProperty] [Range(0f, 1f)] [SerializeField] private float _forcedVelocityFriction = .2f;

	/// <summary>
	/// With the default friction 0.2, a forced velocity of 1.2 becomes 0.96, then 0.768, which is
	/// at or below 0.8 and is zeroed.
	/// </summary>
	[Tooltip("The lowest velocity point where we zero out velocity completely")]
	[Range(0.002f, 1f)]
	[SerializeField]
	[JsonProperty]
	private float _minimumVelocity = .8f;

	[SerializeField] [JsonProperty] private bool _shouldPlayerPredict = true;
	[JsonProperty] [SerializeField] private bool _shouldSetupCanvas = true;

	/// <summary>
	/// Taken from the only artillery ability; RegisterAbility rejects a second artillery ability
	/// while this is set.
	/// </summary>
	private ArtilleryCrosshair _crosshair;
	/// <summary>
	/// Created in OnStartServer only for non-static unit types, so it stays null on clients and for
	/// static units.
	/// </summary>
	private CobraLagCompensationEntity _lagCompensationEntity;
	private bool _isShielded;
	private bool _isStunned;
	/// <summary>
	/// Starts true so the first SetVisibility(false) call is not skipped by the early return.
	/// </summary>
	private bool _isVisible = true;
	private Transform _model;
	private BaseUnitModel _baseUnitModel;
	private bool _isBuffed;
	/// <summary>
	/// Written by the auto-aim component's TargetAcquired event; null means no target and leaves
	/// rotation unset.
	/// </summary>
	private Transform _autoAimTarget;
	/// <summary>
	/// Awake fills it from every child renderer, inactive ones included; OnAbilityRegistered
	/// replaces it with the model's renderers plus the blob shadow renderer.
	/// </summary>
	private IList<Renderer> _renderers;
	private Animator _animator;
	private CharacterController _characterController;
	private float _calculatedMovementSpeed;
	private UnitCanvas _unitCanvas;
	private float _timeCreated;
	/// <summary>
	/// Dirty bit 1 in OnSerialize; write it through NetworkPlayerName so the change is marked for
	/// sending.
	/// </summary>
	[SyncVar] [HideInInspector] public string PlayerName;
	protected Vector3 OriginalCameraFollowDelta;

	/// <summary>
	/// Dirty bit 2; a byte, so SetAbilityCount keeps only the low eight bits of its int argument.
	/// Zero means the count is not yet known.
	/// </summary>
	[SyncVar(hook = "OnAbilityCountSyncVarChanged")]
	private byte _abilityCountSyncVar;

	/// <summary>
	/// Dirty bit 4; the game server id used by UpdateFriendStatusToLocalPlayer to look up friend
	/// status.
	/// </summary>
	[SyncVar] private int _gameServerIdSyncVar;
	/// <summary>
	/// Dirty bit 8; OnStartClient uses it to show or hide a monster's mesh for late joiners.
	/// </summary>
	[SyncVar] public bool UnitSpawnedSyncVar;

	#region Properties

	protected List<BaseAbility> Abilities
	{
		get { return _abilities; }
	}

	public BaseUnitModel BaseUnitModel
	{
		get { return _baseUnitModel; }
	}

	public UnitCanvas UnitCanvas
	{
		get { return _unitCanvas; }
	}

	protected RemoteNetworkedUnit RemoteNetworkedUnitPrefab
	{
		get { return _remoteNetworkedUnitPrefab; }
	}

	public ArtilleryCrosshair Crosshair
	{
		get { return _crosshair; }
	}

	/// <summary>
	/// Subclasses returning false stop TryRegisterAutoAiming from hooking the aim component and
	/// TryFaceAutoAimDirection from overwriting input rotation.
	/// </summary>
	protected virtual bool ShouldFaceAutoAimDirection
	{
		get { return true; }
	}

	protected virtual bool ShouldArtilleryModeMoveToClosestMonster
	{
		get { return true; }
	}

	protected bool ShouldSetupCanvas
	{
		get { return _shouldSetupCanvas; }
	}

	public bool ShouldPlayerPredict
	{
		get { return _shouldPlayerPredict; }
	}

	public float BaseMovementSpeedMultiplier
	{
		get { return _baseMovementSpeedMultiplier; }
	}

	public float SpawnInputLockDuration
	{
		get { return _spawnInputLockDuration; }
	}

	public InSessionFriendType? FriendStatusToLocalPlayer { get; private set; }

	public PlayerInputCommandInput LastPlayerInput { get; private set; }

	public UnitMetaType MetaType
	{
		// Minions are reported as Monster here because IsArmy is false for them.
		get { return IsArmy ? UnitMetaType.Army : UnitMetaType.Monster; }
	}

	public Transform FollowPivotedTarget
	{
		get { return transform; }
	}

	public RemoteNetworkedUnit RemoteNetworkedUnit { get; private set; }
	public LocalNetworkedUnit LocalNetworkedUnit { get; private set; }

	public float CalculatedMovementSpeed
	{
		get { return _calculatedMovementSpeed; }
	}

	public float ForcedVelocityFriction
	{
		get { return _forcedVelocityFriction; }
	}

	public bool HasTurnSpeed
	{
		get { return _rotationTurnSpeed > 0; }
	}

	public bool IsBotPlayer
	{
		// False whenever no controller or server controller has been bound yet.
		get { return PlayerController != null && PlayerController.ServerController != null && PlayerController.ServerController.IsBot; }
	}

	public UnitRagdoll Ragdoll { get; private set; }

	public CobraLagCompensationEntity LagCompensationEntity
	{
		get { return _lagCompensationEntity; }
	}

	public float TimeAlive
	{
		// Measured from the Time.time captured in Awake, not from network spawn.
		get { return Time.time - _timeCreated; }
	}

	/// <summary>
	/// Only grows: HandleInput adds one fixed time step for each command that carries no data, and
	/// nothing in this class resets it.
	/// </summary>
	public float NoInputDuration { get; private set; }

	public bool IsStunned
	{
		get { return _isStunned; }
	}

	public List<UnitState> UnitStates
	{
		get { return _unitStates; }
	}

	public Transform VisualTransform
	{
		get { return Model != null ? Model : transform; }
	}

	public Transform ModelContainer
	{
		get { return _modelPosition; }
	}

	public DeterminsticNetworkRandom DeterminsticNetworkRandom { get; private set; }
	public AirborneHandler AirborneHandler { get; private set; }

	public UnitTemporalStatModifiers TemporalStatModifiers
	{
		get { return _temporalStatModifiers; }
	}

	public int RegisteredAbilitiesCount
	{
		get { return _abilities.Count; }
	}

	public bool IsBuffed
	{
		get { return _isBuffed; }
	}

	public bool IsCloaked { get; private set; }

	public bool IsArtilleryMode { get; private set; }

	public CharacterController CharacterController
	{
		get { return _characterController; }
	}

	public SpectatingType SpectatingType
	{
		get { return IsMonster ? SpectatingType.Monster : SpectatingType.Army; }
	}

	public PlayerNetworkViewArea NetworkViewArea
	{
		get { return _networkViewArea; }
	}

	public Transform Transform
	{
		// Uses Unity's overloaded bool checks so a destroyed unit returns null instead of a
		// destroyed transform.
		get { return this && gameObject ? transform : null; }
	}

	public Transform Model
	{
		get { return _model; }
	}

	public Vector3 UiOffset
	{
		get { return _uiOffset; }
	}

	public Transform CameraFollowTarget { get { return CameraFollowTransform; } }

	public NameCanvas NameLabel
	{
		get { return _nameCanvas; }
	}

	public UnitType Type
	{
		get { return _type; }
	}

	public Animator ModelAnimator
	{
		// ModelAnimator belongs to the loaded model, while Animator below is the one on the unit
		// root; death and monster spawn use the former, army teleport-in the latter.
		get { return _baseUnitModel == null ? null : _baseUnitModel.Animator; }
	}

	public Animator Animator
	{
		get { return _animator; }
	}

	public Vector2 Velocity
	{
		get { return _velocity; }
		set { _velocity = value; }
	}

	public bool IsTutorialUnit
	{
		get { return _type.IsTutorialUnitType(); }
	}

	public bool IsMonster
	{
		get { return _type.IsUnitTypeMonster(); }
	}

	public bool IsMinion
	{
		get { return _type.IsUnitTypeMinion(); }
	}

	public bool IsArmy
	{
		// Anything that is neither monster nor minion counts as army.
		get { return !_type.IsUnitTypeMonster() && !_type.IsUnitTypeMinion(); }
	}

	public bool IsAirUnit
	{
		get { return Type.IsAirUnitType(); }
	}

	public bool IsMountedUnit
	{
		get { return Type.IsMountedUnitType(); }
	}

	public bool CanBeSteppedOnByMonster
	{
		get { return Type.CanBeSteppedOnByMonster(); }
	}

	/// <summary>
	/// Tutorial units are always controllable; without a bound controller nothing is. On the server
	/// a bot's unit counts as controlled, otherwise ownership is decided by IsMine.
	/// </summary>
	public bool HasControl
	{
		get
		{
			if (Type.IsTutorialUnitType()) return true;
			if (PlayerController == null) return false;
			return ((isServer && PlayerController.ServerController != null &&
			         PlayerController.ServerController.IsBot)) || IsMine;
		}
	}

	/// <summary>
	/// A netId of 0 means the identity is not spawned yet, which logs and returns false. On a host
	/// the local client's unit id is compared; on a dedicated server it is always false.
	/// </summary>
	public bool IsMine
	{
		get
		{
			var id = netId;
			if (id.Value == 0)
			{
				Debug.LogError(
					"Tried to call IsMine while NetID is not yet synced. \n this is probably because you tried to access it before OnStartClient/OnStartServer were called");
				return false;
			}

			if (isServer && isClient)
			{
				return PlayerControllerClient.Me != null &&
				       PlayerControllerClient.Me.UnitNetId != 0 &&
				       PlayerControllerClient.Me.UnitNetId == netId.Value;
			}

			if (isServer)
			{
				return false;
			}

			if (PlayerControllerClient.Me == null)
			{
				return false;
			}

			// On a pure client a unit id of 0 returns false here unless the unit selection screen
			// is showing; otherwise the ids are compared.
			var me = PlayerControllerClient.Me.UnitNetId;
			if (me == 0 &&
			    !PlayerControllerClient.Me.UnitSelectionControllerClient.IsShowingUnitSelection)
			{
				return false;
			}

			return me == netId.Value;
		}
	}

	public bool IsInvulnerable { get; private set; }

	public string PublicId
	{
		get
		{
			// Null until a controller with a server controller is bound.
			if (PlayerController == null) return null;
			if (PlayerController.ServerController == null) return null;
			return PlayerController.ServerController.PublicId;
		}
	}

	public string PlayerId { get; private set; }

	public BaseUnitRoundData BaseUnitRoundData { get; private set; }

	public UnitEquippedItems UnitEquippedItems { get; private set; }

	public AutoAimComponent AutoAimComponent { get { return _autoAimComponent; } }

	public BasePlayerController PlayerController { get; private set; }

	public Damageable Damageable { get; private set; }

	public bool IsVisible
	{
		get { return _isVisible; }
	}

	#endregion
	
	/// <summary>
	/// Overwrites the input's movement angle so the unit steers back into the active bounds; only
	/// the x and z axes are checked. For example, a position past max.x and below min.z yields left
	/// plus forward, a diagonal heading. Returns true when a correction was written. HandleInput
	/// calls it only while airborne.
	/// </summary>
	protected bool TryControlGameBoundaries(PlayerInputCommandInput input, bool isFirstExecution)
	{
		var position = transform.position;
		var bounds = NetworkedSegmentManager.Instance.ActiveGameBounds;
		var direction = Vector3.zero;
		if (position.x > bounds.max.x)
		{
			direction += Vector3.left;
		}
		else if (position.x < bounds.min.x)
		{
			direction += Vector3.right;
		}

		if (position.z > bounds.max.z)
		{
			direction += Vector3.back;
		}
		else if (position.z < bounds.min.z)
		{
			direction += Vector3.forward;
		}

		if (direction != Vector3.zero)
		{
			input.MovementAngle = direction.AsShortAngle();
			return true;
		}

		return false;
	}

	/// <summary>
	/// On the server with shouldSyncOverNetwork, raises UnitNetworkedAnimatorTriggered for
	/// listeners to forward the trigger; the trigger is applied locally only where a client runs,
	/// so a host does both.
	/// </summary>
	public void SetAnimationTrigger(string trigger, bool shouldSyncOverNetwork = false)
	{
		if (Animator == null)
		{
			Debug.LogError(string.Format("Tried to call SetAnimationTrigger on {0}, but Animator is null!", gameObject.name));
			return;
		}

		if (shouldSyncOverNetwork && isServer)
		{
			UnitNetworkedAnimatorTriggered.SafeInvoke(trigger, true);
		}

		if (isClient)
		{
			Animator.SetTrigger(trigger);
		}
	}

	/// <summary>
	/// Mirrors the server stun flag on the client and toggles the model's stun effect.
	/// </summary>
	[Client]
	private void SetStunned(bool isStunned)
	{
		_isStunned = isStunned;
		if (BaseUnitModel != null)
		{
			BaseUnitModel.SetStunEffect(isStunned);
		}
	}

	private Vector2 _velocity;
	private NameCanvas _nameCanvas;
	private AutoAimComponent _autoAimComponent;

	/// <summary>
	/// Counts entries, so two stacked shields give 2.
	/// </summary>
	private int GetActiveUnitStatesCount(UnitStateType unitState)
	{
		return _unitStates.Count(state => state.Type == unitState);
	}

	/// <summary>
	/// Server only. Adding always appends a new entry; removing takes the first entry of that type
	/// whose affecting unit id matches, or the first of that type when ignoreAffectingUnitId is
	/// set. For example, with Shielded entries from units 5 and 7, removing with id 7 leaves the
	/// one from 5. A removal with no match returns without raising UnitStateChanged.
	/// </summary>
	private void ChangeUnitState(bool shouldAdd, UnitStateType type, AbilityType affectingAbility = AbilityType.None, uint affectingUnitNetId = 0, bool ignoreAffectingUnitId = false)
	{
		if (!isServer)
		{
			return;
		}

		UnitState state;
		if (shouldAdd)
		{
			state = new UnitState(type, affectingAbility, affectingUnitNetId);
			_unitStates.Add(state);
		}
		else
		{
			var index = _unitStates.FindIndex(unitState => unitState.Type == type && (ignoreAffectingUnitId || unitState.AffectingUnitId == affectingUnitNetId));
			if (index == -1)
			{
				return;
			}

			state = _unitStates[index];
			_unitStates.RemoveAt(index);
		}

		if (UnitStateChanged != null)
		{
			UnitStateChanged(shouldAdd, state);
		}
	}

	/// <summary>
	/// Returns null both while abilities are still arriving and for an index outside the list.
	/// </summary>
	public BaseAbility GetAbilityByIndex(int abilityIndex)
	{
		if (!AreAbilitiesSynced())
		{
			Debug.LogErrorFormat(
				"UnitType: {0}, Tried to get ability with index: {1} but not all abilites are synced. isBot: {2}",
				Type, abilityIndex, IsBotPlayer);
			return null;
		}

		if (abilityIndex < 0 || abilityIndex >= _abilities.Count)
		{
			return null;
		}

		return _abilities[abilityIndex];
	}

	public BaseAbility GetAbilityByType(AbilityType abilityType)
	{
		if (!AreAbilitiesSynced())
		{
			Debug.LogErrorFormat(
				"UnitType: {0}, Tried to get ability with type: {1} but not all abilites are synced. isBot: {2}",
				Type, abilityType, IsBotPlayer);
			return null;
		}

		// Returns the first ability of the given type in list order, or null.
		return _abilities.FirstOrDefault(ability => ability.Type == abilityType);
	}

	/// <summary>
	/// Checks each top-level ability first and, when asked, that ability's inner abilities one
	/// level deep before moving to the next top-level entry. Returns null when abilities are not
	/// fully synced or nothing matches.
	/// </summary>
	public T GetAbility<T>(bool searchInCompositeAbilities = false) where T : BaseAbility
	{
		if (!AreAbilitiesSynced())
		{
			Debug.LogErrorFormat(
				"UnitType: {0}, Tried to get ability with type: {1} but not all abilites are synced. isBot: {2}",
				Type, typeof(T).FullName, IsBotPlayer);
			return null;
		}

		foreach (var ability in _abilities)
		{
			var t = ability as T;
			if (t != null)
			{
				return t;
			}

			if (!searchInCompositeAbilities)
			{
				continue;
			}

			var compositeAbility = ability as CompositeAbility;
			if (compositeAbility == null)
			{
				continue;
			}

			foreach (var innerAbility in compositeAbility.Abilities)
			{
				t = innerAbility as T;
				if (t != null)
				{
					return t;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// False while the synced count is still zero, even if inspector-set abilities exist.
	/// </summary>
	public bool AreAbilitiesSynced()
	{
		return _abilities.Count > 0 && _abilities.Count == _abilityCountSyncVar;
	}

	/// <summary>
	/// Calls the handler at once for every ability already in the list with its index, then
	/// subscribes it for later registrations unless all abilities are already in. Removing before
	/// adding stops the same delegate instance from being subscribed twice; a fresh lambda each
	/// call is a new instance.
	/// </summary>
	public void AbilityRegisteredHandler(Action<BaseAbility, int> handler)
	{
		if (handler == null)
		{
			return;
		}

		var index = 0;

		foreach (var ability in _abilities)
		{
			handler.SafeInvoke(ability, index, true);
			index++;
		}

		if (DidRegisterAllAbilities())
		{
			return;
		}

		AbilityRegistered -= handler;
		AbilityRegistered += handler;
	}

	/// <summary>
	/// Instantiates the ability, records it for clients when running as server, initialises it at
	/// the given level and applies its simple attributes. An artillery ability is rejected and
	/// destroyed when a crosshair is already set or it has none, so it never reaches the list.
	/// AbilityType.None and a failed instantiation return early.
	/// </summary>
	public void RegisterAbility(AbilityType abilityType, int level)
	{
		if (abilityType == AbilityType.None)
		{
			return;
		}

		var ability = GameResourceSerializationManager.InstansiateAbility(abilityType);
		if (ability == null)
		{
			Debug.LogWarningFormat("Attempted to register null ability, unit {0} ability {1}", _type, abilityType);
			return;
		}

		if (WelrenexNetworkManager.IsServer)
		{
			_abilitiesMetaData.Add(new AbilityMetaData(abilityType, level));
		}

		ability.Init(level);

		var abilityAttributes = ability.GetComponent<SimpleAbilityAttributes>();
		if (abilityAttributes != null)
		{
			abilityAttributes.Apply(level);
		}

		var artilleryWeapon = ability.GetComponentInChildren<IArtilleryWeapon>();
		if (artilleryWeapon != null)
		{
			if (_crosshair != null)
			{
				Destroy(ability.gameObject);
				Debug.LogError("More than 1 artillery abilities on same unit!");
				return;
			}
			else if (artilleryWeapon.ArtilleryCrosshair == null)
			{
				Destroy(ability.gameObject);
				Debug.LogError("Artillery ability has no crosshair!");
				return;
			}
			else
			{
				_crosshair = artilleryWeapon.ArtilleryCrosshair;
			}
		}

		_abilities.Add(ability);

		// Captured as a byte for the closure below so each spawn ability reports its own index.
		var abilityIndex = (byte)(_abilities.Count - 1);
		// Only human players' units on the server forward spawn count changes, and only to the
		// owning client's connection.
		if (isServer && PlayerController != null && PlayerController.ServerController != null && !PlayerController.ServerController.IsBot)
		{
			var spawnAbility = ability.GetComponentInChildren<ISpawnAbility>();
			if (spawnAbility != null)
			{
				spawnAbility.SpawnCountChanged +=
					spawnCount =>
						CallTargetSpawnCountChanged(PlayerController.ServerController.connectionToClient,
							abilityIndex, spawnCount);
			}
		}

		// When the model has no container for this ability, or no model is loaded, the ability is
		// parked at the unit root with zero local offset and rotation.
		if (_baseUnitModel == null || !_baseUnitModel.TryPlaceAbilityInContainer(ability, abilityIndex))
		{
			ability.transform.SetParent(transform);
			ability.transform.localPosition = Vector3.zero;
			ability.transform.localRotation = Quaternion.identity;
		}

		OnAbilityRegistered(ability);
		AbilityRegistered.SafeInvoke(ability, abilityIndex, true);

		// Once every expected ability has arrived, pending handlers are dropped, since
		// AbilityRegisteredHandler calls late subscribers directly.
		if (DidRegisterAllAbilities())
		{
			AbilityRegistered = null;
		}
	}

	/// <summary>
	/// Runs on the owning client; the index is resolved through GetAbilityByIndex, so it returns
	/// null and logs until all abilities are synced.
	/// </summary>
	[TargetRpc(channel = 0)]
	private void TargetSpawnCountChanged(NetworkConnection connection, byte abilityIndex, byte spawnCount)
	{
		var baseAbility = GetAbilityByIndex(abilityIndex);
		var ability = baseAbility as ISpawnAbility;
		if (ability == null)
		{
			Debug.LogError("Received spawn count changed for non ISpawnAbility ability! " +
			               (baseAbility != null ? baseAbility.name : "null"));
			return;
		}

		ability.UpdateAbilityCounter(spawnCount);
	}

	/// <summary>
	/// Rebuilds the renderer list from the model's children, inactive ones included, plus the blob
	/// shadow, replacing the list gathered in Awake. Does nothing when no model was loaded.
	/// </summary>
	protected virtual void OnAbilityRegistered(BaseAbility ability)
	{
		if (BaseUnitModel == null)
		{
			return;
		}

		_renderers = new List<Renderer>();
		_renderers.AddRange(BaseUnitModel.GetComponentsInChildren<Renderer>(true));

		var blobShadowRenderer = BaseUnitModel.GetBlobShadowRenderer();
		if (blobShadowRenderer != null)
		{
			_renderers.Add(blobShadowRenderer);
		}
	}

	/// <summary>
	/// Monsters and minions form one side and army units the other; a monster and a minion are
	/// allied, a monster and an army unit are not.
	/// </summary>
	public bool IsAlliedWith(BaseUnit toCheck)
	{
		return ((IsMonster || IsMinion) && (toCheck.IsMonster || toCheck.IsMinion)) ||
		       (IsArmy && toCheck.IsArmy);
	}

	/// <summary>
	/// Repeating the current mode returns early. Only a controlling instance toggles the crosshair
	/// and may snap it to the closest monster. ArtilleryModeSet fires before IsArtilleryMode is
	/// updated, so listeners reading the property still see the old value.
	/// </summary>
	public virtual void SetArtilleryMode(bool isArtilleryMode)
	{
		if (IsArtilleryMode == isArtilleryMode)
		{
			return;
		}

		var artilleryWeapon = GetAbility<ArtilleryProjectileWeapon>(true);

		if (HasControl)
		{
			Crosshair.SetActive(this, isArtilleryMode, artilleryWeapon);
			if (ShouldArtilleryModeMoveToClosestMonster)
			{
				if (isArtilleryMode)
				{
					Crosshair.MoveToClosestMonster();
				}
			}

		}

		if (isClient && IsMine && !isArtilleryMode)
		{
			CameraFollowTarget.localPosition = Vector3.zero;
		}

		ArtilleryModeSet.SafeInvoke(isArtilleryMode, true);
		IsArtilleryMode = isArtilleryMode;
	}

	/// <summary>
	/// Schedules BuffEnded by name without cancelling earlier calls, so with overlapping buffs the
	/// earliest pending BuffEnded clears the flag.
	/// </summary>
	public void MarkAsBuffed(float duration)
	{
		if (_baseUnitModel != null)
		{
			_baseUnitModel.SetBuffed(true);
		}

		Invoke("BuffEnded", duration);
		_isBuffed = true;
	}

	private void BuffEnded()
	{
		if (_baseUnitModel != null)
		{
			_baseUnitModel.SetBuffed(false);
		}

		_isBuffed = false;
	}

	private void AutoAimOnTargetAcquired(Transform target)
	{
		_autoAimTarget = target;
	}

	protected virtual void Start()
	{
		RecalculateMovementSpeed(_baseMovementSpeedMultiplier);
	}

	/// <summary>
	/// Passing false stores the new multiplier but leaves _calculatedMovementSpeed at its old value
	/// until a later recalculation.
	/// </summary>
	public void OverrideBaseMovementSpeedMultiplier(float newBaseMovementSpeedMultiplier,
		bool shouldRecalculateMovementSpeed = true)
	{
		_baseMovementSpeedMultiplier = newBaseMovementSpeedMultiplier;
		if (!shouldRecalculateMovementSpeed)
		{
			return;
		}

		RecalculateMovementSpeed(_baseMovementSpeedMultiplier);
	}

	private void RecalculateMovementSpeed(float newBaseMovementSpeedMultiplier)
	{
		_calculatedMovementSpeed =
			DynamicVariableManager.instance.GetCalculatedSpeed(newBaseMovementSpeedMultiplier);
	}

	/// <summary>
	/// Instantiates the model for this unit type and parents it under _modelPosition keeping local
	/// placement. On clients, air units and Soldier units set up the aircraft movement controller,
	/// left disabled for Soldier, and monster meshes stay hidden until spawn. Without a model the
	/// root transform stands in as the model.
	/// </summary>
	private void TryLoadUnitModel()
	{
		_baseUnitModel = GameResourceManager.UnitModelResourceManager.Instantiate(_type);
		if (_baseUnitModel != null)
		{
			_model = _baseUnitModel.transform;
			_model.SetParent(_modelPosition, false);
			_baseUnitModel.ApplyOffset();

			if (WelrenexNetworkManager.IsClient)
			{
				var shouldEnable = Type.Equals(UnitType.Soldier);
				if (Type.IsAirUnitType() || shouldEnable)
				{
					var movementController = _model.GetComponent<BaseAircraftMovementController>();
					if (movementController != null)
					{
						movementController.Setup(this);
						if (shouldEnable)
						{
							movementController.enabled = false;
						}
					}
					else
					{
						Debug.LogErrorFormat("Unit model for air unit of type {0} lacks an aircraft movement controller", Type);
					}
				}

				if (Type.IsUnitTypeMonster())
				{
					var monster = _baseUnitModel as MonsterModel;
					if (monster != null)
					{
						monster.SetMeshVisibility(false);
					}
				}
			}
		}
		else
		{
			_model = transform;
		}
	}

	/// <summary>
	/// The model is loaded before renderers are collected so its renderers are included. On death
	/// the CharacterController is destroyed, and the server also runs UnitDiedOnServer.
	/// </summary>
	protected virtual void Awake()
	{
		DeterminsticNetworkRandom = new DeterminsticNetworkRandom();
		_timeCreated = Time.time;
		_characterController = GetComponent<CharacterController>();
		Damageable = GetComponent<Damageable>();
		AirborneHandler = GetComponent<AirborneHandler>();
		Ragdoll = GetComponentInChildren<UnitRagdoll>();
		TryLoadUnitModel();

		_animator = GetComponent<Animator>();

		_renderers = new List<Renderer>();
		_renderers.AddRange(GetComponentsInChildren<Renderer>(true));

		// Stores the camera follow offset before anything moves it.
		if (CameraFollowTarget)
		{
			OriginalCameraFollowDelta = CameraFollowTarget.localPosition;
		}

		Damageable.Died += (damagealblie) =>
		{
			if (_characterController != null)
			{
				Destroy(_characterController);
			}

			if (isServer)
			{
				UnitDiedOnServer();
			}
		};
	}

	/// <summary>
	/// Skips work when the unit has already been destroyed. Non-owned units look up friend status
	/// and keep listening until it is known. Monsters, minions and tutorial units are made visible;
	/// other units are hidden and their GameObject deactivated.
	/// </summary>
	[Client]
	protected override void OnStartClientWithLocalPlayerControllerAssigned()
	{
		if (!this || !gameObject)
		{
			return;
		}

		if (!IsMine)
		{
			UpdateFriendStatusToLocalPlayer();

			if (!FriendStatusToLocalPlayer.HasValue)
			{
				SessionFriendsManager.Instance.FriendStatusChangedClient += OnFriendStatusChangedClient;
			}
		}
		SetupUnitCanvas();
		SetVisibility(IsMonster || IsMinion || IsTutorialUnit, true);
		HandleSpawnLock();
		UnitVisualsManager.instance.SetUnitAffiliation(this);
	}

	/// <summary>
	/// Unsubscribes itself once a status is found, so it runs at most until the first match.
	/// </summary>
	private void OnFriendStatusChangedClient(string friendName, InSessionFriendType friendType,
		InSessionFriendStatusType status)
	{
		UpdateFriendStatusToLocalPlayer();

		if (FriendStatusToLocalPlayer.HasValue)
		{
			SessionFriendsManager.Instance.FriendStatusChangedClient -= OnFriendStatusChangedClient;
		}
	}

	/// <summary>
	/// Without a status this returns before touching the health bar or affiliation; with one it
	/// refreshes both and binds any world UI controller to the friend.
	/// </summary>
	private void UpdateFriendStatusToLocalPlayer()
	{
		FriendStatusToLocalPlayer = SessionFriendsManager.Instance.GetFriendStatusByGameServerId(_gameServerIdSyncVar);
		if (!FriendStatusToLocalPlayer.HasValue)
		{
			return;
		}

		SetHealthBar();
		UnitVisualsManager.instance.SetUnitAffiliation(this);
		var worldUiController = GetComponent<WorldUIController>();
		if (worldUiController != null)
		{
			worldUiController.BindToFriend(this, FriendStatusToLocalPlayer.Value);
		}
	}

	/// <summary>
	/// On the server, returns null for a host's own unit since there is no remote connection to it;
	/// clients return their connection to the server.
	/// </summary>
	public NetworkConnection GetNetworkConnection()
	{
		if (PlayerController == null)
		{
			return null;
		}

		if (isServer)
		{
			return IsMine ? null : PlayerController.connectionToClient;
		}

		return PlayerController.connectionToServer;
	}

	/// <summary>
	/// A nonzero AbilityInputLock blocks all three slots; otherwise Fire1, Fire2 and Fire3 are
	/// tried in that order.
	/// </summary>
	private void TryActivateAbility(PlayerInputCommandInput inputMessage, bool isFirstExecution)
	{
		if (_temporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.AbilityInputLock) > 0f)
		{
			return;
		}

		TryActivateAbility(FireType.Fire1, isFirstExecution, inputMessage);
		TryActivateAbility(FireType.Fire2, isFirstExecution, inputMessage);
		TryActivateAbility(FireType.Fire3, isFirstExecution, inputMessage);
	}

	/// <summary>
	/// The fire type's numeric value is the ability index, and out-of-range or null slots are
	/// ignored. Tappable abilities are handled entirely by TryHandleTappableAbility. A plain
	/// ability activates while pressed and gets NoActivation otherwise. A hold-release ability
	/// starts holding on a press once its cooldown is ready, entering artillery mode for artillery
	/// weapons, then activates on the first command without the press while holding.
	/// </summary>
	public void TryActivateAbility(FireType fireType, bool isFirstExecution, PlayerInputCommandInput inputMessage)
	{
		var index = (int)fireType;
		if (index < 0 || index >= _abilities.Count)
		{
			return;
		}

		var ability = _abilities[index];
		if (ability == null)
		{
			return;
		}

		var isPlayerActivating = inputMessage.IsFirePressed(fireType);

		if (TryHandleTappableAbility(isFirstExecution, inputMessage, ability, isPlayerActivating))
		{
			return;
		}

		if (!ability.IsHoldRelease && !isPlayerActivating)
		{
			ability.NoActivation(isFirstExecution);
			return;
		}

		if (ability.IsHoldRelease)
		{
			if (isPlayerActivating)
			{
				if (!ability.Cooldown.IsReady)
				{
					return;
				}

				ability.SetIsHolding(true, isFirstExecution, inputMessage);

				if (ability is ArtilleryProjectileWeapon)
				{
					SetArtilleryMode(true);
				}

				return;
			}

			if (!ability.IsHolding)
			{
				return;
			}

			ability.SetIsHolding(false, isFirstExecution, inputMessage);
		}

		ability.TryActivate(isFirstExecution, inputMessage);
	}

	/// <summary>
	/// Returns true for every ITappable so the normal press and hold logic never runs for it. While
	/// on cooldown the input is swallowed. A press arms IsListeningToTap, and a later tap activates
	/// only if it was armed.
	/// </summary>
	private static bool TryHandleTappableAbility(bool isFirstExecution, PlayerInputCommandInput inputMessage, BaseAbility ability, bool isPlayerActivating)
	{
		var tappableAbility = ability as ITappable;
		if (tappableAbility == null)
		{
			return false;
		}

		if (!ability.Cooldown.IsReady)
		{
			return true;
		}

		if (inputMessage.DidTap && tappableAbility.IsListeningToTap)
		{
			ability.TryActivate(isFirstExecution, inputMessage);
		}
		else if (isPlayerActivating)
		{
			tappableAbility.IsListeningToTap = true;
		}

		return true;
	}

	/// <summary>
	/// On the server the controller must already carry a server controller, since PlayerId is read
	/// from it. The networked unit handlers are created only on the first binding; rebinding reuses
	/// them.
	/// </summary>
	public void BindToPlayerController(BasePlayerController controller)
	{
		var isWasAssigned = PlayerController != null;
		PlayerController = controller;

		if (isServer)
		{
			PlayerId = PlayerController.ServerController.PlayerId;
			if (!isWasAssigned)
			{
				RegisterNetworkedUnitHandler(_localNetworkedUnitPrefab);
				RegisterNetworkedUnitHandler(_remoteNetworkedUnitPrefab);
			}
		}

		PlayerController.LastUnitType = Type;
		PlayerControllerAssigned.SafeInvoke(controller, true);
	}

	/// <summary>
	/// Removes the friend listener, spectating entry, event listeners, unit canvas and crosshair
	/// when the network object goes away.
	/// </summary>
	public override void OnNetworkDestroy()
	{
		base.OnNetworkDestroy();
		if (SessionFriendsManager.Instance)
		{
			SessionFriendsManager.Instance.FriendStatusChangedClient -= OnFriendStatusChangedClient;
		}

		SpectatingManager.RemoveSpectatingBaseUnit(this);
		ClearEventListeners();

		if (_unitCanvas && _unitCanvas.gameObject)
		{
			Destroy(_unitCanvas.gameObject);
		}

		if (Crosshair != null)
		{
			Destroy(Crosshair.gameObject);
		}
	}

	#region bonus

	/// <summary>
	/// Health bonuses heal by the bonus amount relative to health; score bonuses are raised with a
	/// null ability. Other bonus types are ignored.
	/// </summary>
	[Server]
	public virtual void ActivateBonus(IBonus bonus)
	{
		switch (bonus.Type)
		{
			case BonusType.Health:
				Damageable.HealRelative(bonus.Amount);
				break;
			case BonusType.Score:
				ScoreIncrease.SafeInvoke(null, bonus.Amount, true);
				break;
		}
	}

	#endregion

	/// <summary>
	/// Runs only in play mode. A still-living unit is killed first so Died subscribers run, and
	/// Destroyed is raised before ClearEventListeners drops the other listeners.
	/// </summary>
	protected override void OnInternalDestroy()
	{
		if (!SceneUtil.IsPlaying)
		{
			return;
		}

		if (Damageable != null && Damageable.IsAlive)
		{
			Damageable.Kill();
		}

		if (Destroyed != null)
		{
			Destroyed(TimeAlive);
		}

		ClearEventListeners();
		if (_networkViewArea != null)
		{
			Destroy(_networkViewArea.gameObject);
		}
		if (_crosshair != null)
		{
			Destroy(_crosshair.gameObject);
		}
		DestroyUnitCanvas();
		UnitManager.RemoveUnit(this);
	}

	/// <summary>
	/// Same effect as the Velocity setter; HandleForcedVelocityDecrease then decays the value each
	/// tick.
	/// </summary>
	public void SetForcedVelocity(Vector2 newVelocity)
	{
		_velocity = newVelocity;
	}

	#region rpcs

	/// <summary>
	/// On a host the server side has already marked the buff, so only pure clients call
	/// MarkAsBuffed; every client sets the model's buff visual.
	/// </summary>
	[ClientRpc(channel = 5)]
	public void RpcBuffReceived(bool isPositive, float buffDuration)
	{
		if (!isServer)
		{
			MarkAsBuffed(buffDuration);
		}

		BaseUnitModel.SetBuffed(true);
	}

	#endregion

	#region abstract overrides

	/// <summary>
	/// A request to become visible while already active is skipped when the flag says hidden and
	/// the GameObject should be toggled. Otherwise the flag, GameObject, renderers, canvas and
	/// Damageable are updated and UnitVisibilityChanged fires. SetShield(false) clears the shield
	/// visual only when no shield state remains.
	/// </summary>
	[Client]
	public void SetVisibility(bool isVisible, bool setGameObjectActive = true)
	{
		if (isVisible && !_isVisible)
		{
			if (setGameObjectActive)
			{
				if (gameObject.activeInHierarchy)
				{
					return;
				}
			}
		}

		_isVisible = isVisible;

		if (setGameObjectActive)
		{
			gameObject.SetActive(isVisible);
		}

		SetRenderersVisibility(isVisible);
		SetShield(false);
		if (UnitCanvas != null)
		{
			UnitCanvas.SetVisibility(isVisible);
		}

		Damageable.SetVisibility(isVisible);
		UnitVisibilityChanged.SafeInvoke(this, isVisible, true);
	}

	/// <summary>
	/// Destroyed renderers and particle renderers are skipped, so particle effects keep their own
	/// enabled state.
	/// </summary>
	[Client]
	private void SetRenderersVisibility(bool isVisible)
	{
		foreach (var rendererComponent in _renderers)
		{
			if (!rendererComponent)
			{
				continue;
			}

			if (rendererComponent is ParticleSystemRenderer)
			{
				continue;
			}

			rendererComponent.enabled = isVisible;
		}
	}

	[Client]
	protected virtual void SpawnExplosionEffect()
	{
		if (EffectManager.Instance != null)
		{
			EffectManager.Instance.InstantiateAndPlayEffect(EffectType.Explosion, transform.position, 1);
		}
	}

	/// <summary>
	/// Stops spectating and raises FlaggedAsLocalPlayerUnit. Human players also get
	/// death-to-spectate handling, the camera, world UI, a range indicator and visibility, with the
	/// out-of-screen indicator for army units. Every owned unit hooks auto-aim and spawn counters
	/// for each ability, now or as it registers, and clients run the spawn animation.
	/// </summary>
	public virtual void FlagAsPlayerOwnedUnit()
	{
		SpectatingManager.TryStop();

		if (!PlayerController.ServerController.IsBot)
		{
			Damageable.Died += damageable => LocalUnitDiedOnClient();
			if (IsArmy)
			{
				OutOfScreenIndicatorManager.instance.SetActive(true);
			}
		}

		FlaggedAsLocalPlayerUnit.SafeInvoke(true);

		if (!PlayerController.ServerController.IsBot)
		{
			CameraManager.instance.SetPlayerOwnedUnit(this);
			var worldUiController = GetComponent<WorldUIController>();
			if (worldUiController != null)
			{
				worldUiController.BindToLocalUnit(this, Type != UnitType.Artillery);
			}

			PlayerController.ClientController.UnitSelectionControllerClient.IsShowingUnitSelection = false;
			SetVisibility(true);
		}

		AbilityRegisteredHandler((ability, i) =>
		{
			TryRegisterAutoAiming(ability);
			TryRegisterSpawnAbility(ability);
		});

		if (!PlayerController.ServerController.IsBot)
		{
			gameObject.AddComponent<LocalPlayerRangeIndicator>();
		}

		if (WelrenexNetworkManager.IsClient)
		{
			TryAnimateSpawn();
			UnitManager.IncrementUnitPlayerCounter(Type);
		}
		SetHealthBar();
	}

	/// <summary>
	/// Forwards each spawn count change to the ability's own counter on the local instance.
	/// </summary>
	private static void TryRegisterSpawnAbility(BaseAbility ability)
	{
		if (ability == null)
		{
			return;
		}

		var spawnAbility = ability.GetComponentInChildren<ISpawnAbility>();
		if (spawnAbility == null)
		{
			return;
		}

		spawnAbility.SpawnCountChanged += (spawnCount) =>
			{
				spawnAbility.UpdateAbilityCounter(spawnCount);
			};
	}

	/// <summary>
	/// When several abilities carry an auto-aim component, the last one registered replaces
	/// _autoAimComponent; each call adds a TargetAcquired subscription.
	/// </summary>
	public void TryRegisterAutoAiming(BaseAbility ability)
	{
		if (!ShouldFaceAutoAimDirection)
		{
			return;
		}

		if (ability == null)
		{
			return;
		}

		var autoAImComp = ability.transform.GetComponentInChildren<AutoAimComponent>();
		if (autoAImComp != null)
		{
			_autoAimComponent = autoAImComp;
			_autoAimComponent.TargetAcquired += AutoAimOnTargetAcquired;
		}
	}

	/// <summary>
	/// The coroutine needs an active GameObject, so destroyed or inactive units return early.
	/// </summary>
	protected virtual void LocalUnitDiedOnClient()
	{
		if (!this || !gameObject || !gameObject.activeInHierarchy)
		{
			return;
		}

		StartCoroutine(TryBeginSpectating(SpectatingType.Monster));
	}

	/// <summary>
	/// Aborts when the game is no longer running after the delay.
	/// </summary>
	private static IEnumerator TryBeginSpectating(SpectatingType spectatingType)
	{
		if (spectatingType == SpectatingType.Monster)
		{
			yield return new WaitForSeconds(DeathDelayBeforeSpectating);
		}

		if (!CobraStateMachine.Instance.GameState.IsRunningState())
		{
			yield break;
		}

		SpectatingManager.Start(spectatingType);
	}

	/// <summary>
	/// Removes the unit from spectating and its canvas, then plays death animation, ragdoll and
	/// sound.
	/// </summary>
	[Client]
	protected virtual void UnitDiedOnClient()
	{
		SpectatingManager.RemoveSpectatingBaseUnit(this);
		DestroyUnitCanvas();
		TryAnimateDeath();
		TryEnableRagdoll();
		TryPlayDeathSound();
	}

	[Client]
	private void TryPlayDeathSound()
	{
		if (_deathAudioClip == null)
		{
			return;
		}

		SoundManager.instance.PlayClipAtPoint(_deathAudioClip, transform.position,
			SoundManager.instance.DeathSoundMultiplier, 1f);
	}

	/// <summary>
	/// The blob shadow is moved to follow the ragdoll before it animates.
	/// </summary>
	[Client]
	private void TryEnableRagdoll()
	{
		if (Ragdoll == null)
		{
			return;
		}

		if (_blobShadow != null)
		{
			_blobShadow.Follow(Ragdoll.transform);
		}

		Ragdoll.Animate();
	}

	/// <summary>
	/// Mechanical units hide their model and play an explosion scaled by type instead of a death
	/// animation. Other units need an active model animator to play the Die trigger.
	/// </summary>
	[Client]
	protected virtual void TryAnimateDeath()
	{
		if (Type.IsMechanicalUnitType())
		{
			Model.gameObject.SetActive(false);
			var explosionScale = EffectManager.Instance.GetMechanicalExplosionScaleByType(Type);
			EffectManager.Instance.InstantiateAndPlayEffect(EffectType.MechanicalExplosion, Model.position,
				explosionScale);
			return;
		}

		if (ModelAnimator == null || !ModelAnimator.gameObject.activeSelf)
		{
			return;
		}

		ModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Die]);
	}

	/// <summary>
	/// Applies the spawn lock and shows renderers before animating; army units teleport in after
	/// the delay, monsters play their spawn animation, and other types only get the lock.
	/// </summary>
	[Client]
	public virtual void TryAnimateSpawn(float delay = 0f)
	{
		HandleSpawnLock();
		SetRenderersVisibility(true);
		if (Type.IsArmyUnitType())
		{
			StartCoroutine(TryAnimateArmySpawn(delay));
			return;
		}

		if (Type.IsUnitTypeMonster())
		{
			StartCoroutine(TryAnimateMonsterSpawn());
		}
	}

	/// <summary>
	/// Waits one frame at a time until the root animator is active. The owner's first spawn in a
	/// round clears that flag, starts the cinematic and uses the configured army delay instead of
	/// the passed one.
	/// </summary>
	[Client]
	private IEnumerator TryAnimateArmySpawn(float delay)
	{
		if (Animator == null)
		{
			Debug.LogWarning("Tried to activate 'teleport in' animation but animator is null");
			yield break;
		}

		while (!Animator.isActiveAndEnabled)
		{
			yield return null;
		}

		if (IsMine && PlayerControllerClient.Me && PlayerControllerClient.Me.IsFirstSpawnInRound)
		{
			PlayerControllerClient.Me.IsFirstSpawnInRound = false;
			CameraManager.instance.InitiateArmySpawnCinematicSequence();
			StartCoroutine(AnimateArmySpawnDelayed(GlobalConfigManager.instance.ArmyUnitSpawnDelay));
		}
		else
		{
			StartCoroutine(AnimateArmySpawnDelayed(delay));
		}
	}

	[Client]
	private void AnimateArmySpawn()
	{
		Animator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.TeleportIn]);
		if (DefensePoint.Instance != null)
		{
			DefensePoint.Instance.TryActivateTeleportInEffect();
			BaseUnitModel.TryTweenTeleportEffectAdditiveFadeout();
		}
	}

	/// <summary>
	/// The PreTeleportIn trigger fires only for a nonzero delay, so an immediate spawn goes
	/// straight to TeleportIn.
	/// </summary>
	[Client]
	private IEnumerator AnimateArmySpawnDelayed(float delay)
	{
		if (!delay.Equals(0f))
		{
			Animator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.PreTeleportIn]);
		}			
		yield return new WaitForSeconds(delay);
		AnimateArmySpawn();
	}

	/// <summary>
	/// Waits until the model animator is active, then reveals the monster mesh, triggers Spawn,
	/// sets the fresnel colour and plays the spawn effect.
	/// </summary>
	[Client]
	private IEnumerator TryAnimateMonsterSpawn()
	{
		if (ModelAnimator == null)
		{
			Debug.LogWarning("Tried to activate 'monster spawn' animation but model animator is null");
			yield break;
		}

		while (!ModelAnimator.isActiveAndEnabled)
		{
			yield return null;
		}

		var monsterModel = BaseUnitModel as MonsterModel;
		if (monsterModel != null)
		{
			monsterModel.SetMeshVisibility(true);
		}

		ModelAnimator.TrySetTrigger(
			AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Spawn]);
		BaseUnitModel.MaterialController.SetMaterialProperty(MaterialProperty.FresnelColor,
			UnitVisualsManager.instance.MonsterSpawnFresnelColor);
		EffectManager.Instance.InstantiateAndPlayEffect(EffectType.MonsterSpawn, transform.position);
	}

	[Client]
	public virtual void RemoteUnitMovedOnClient(Vector3 delta)
	{
	}

	[Client]
	public virtual void RemoteUnitRotatedOnClient(float rotation)
	{
	}

	#endregion overrides

	/// <summary>
	/// Pure clients register the unit here; hosts already did so in OnStartServer. Pure clients
	/// subscribe to metadata changes before replaying entries already present, so items added later
	/// arrive through the callback. A monster mesh shows only once UnitSpawnedSyncVar is true.
	/// </summary>
	[Client]
	public override void OnStartClient()
	{
		if (!isServer)
		{
			UnitManager.RegisterUnit(this);
		}

		base.OnStartClient();
		SpectatingManager.AssignSpectatingBaseUnit(this);
		if (!isServer)
		{
			Destroy(_networkViewArea);
			_abilitiesMetaData.Callback += AbilityRegisteredOnClient;
			for (var i = 0; i < _abilitiesMetaData.Count; i++)
			{
				AbilityRegisteredOnClient(SyncList<AbilityMetaData>.Operation.OP_ADD, i);
			}
		}

		Damageable.Died += (dmg) =>
		{
			if (gameObject.activeSelf)
			{
				UnitDiedOnClient();
			}
		};

		if (Type.IsUnitTypeMonster())
		{
			var monster = BaseUnitModel as MonsterModel;
			if (monster != null)
			{
				monster.SetMeshVisibility(UnitSpawnedSyncVar);
			}
		}
	}

	/// <summary>
	/// Pure clients update their own state list first, so SetShield's counts already exclude a
	/// removed state; on a host ChangeUnitState has updated the shared list. Any state type outside
	/// the four handled ones throws.
	/// </summary>
	[Client]
	public void UnitStateChangedCalled(UnitState state, bool added, bool immediate = false)
	{
		if (!isServer)
		{
			if (added)
			{
				_unitStates.Add(state);
			}
			else
			{
				_unitStates.Remove(state);
			}			
		}

		switch (state.Type)
		{
			case UnitStateType.Airborne:
				AirborneHandler.SetAirborne(added, !immediate);
				break;
			case UnitStateType.Stunned:
				SetStunned(added);
				break;
			case UnitStateType.Shielded:
				SetShield(added, immediate);
				break;
			case UnitStateType.ShieldedBy:
				SetShieldByVisuals(state, state.AffectingAbility, added);
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// A connector effect is added only for PersonalShield; on removal the first connector pointing
	/// at the affecting unit is destroyed.
	/// </summary>
	[Client]
	private void SetShieldByVisuals(UnitState state, AbilityType affectingAbility, bool added)
	{
		SetShield(added);

		if (added)
		{
			if (affectingAbility == AbilityType.PersonalShield)
			{
				var shieldedBy = gameObject.AddComponent<UnitConnectorEffect>();
				shieldedBy.Setup(state.AffectingUnitId);
			}
		}
		else
		{
			var unitConnectors = GetComponents<UnitConnectorEffect>();
			foreach (var unitConnector in unitConnectors)
			{
				if (unitConnector.TargetNetId == state.AffectingUnitId)
				{
					Destroy(unitConnector);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Turning the shield off is skipped while any Shielded or ShieldedBy state remains, so
	/// overlapping shields keep the visual until the last ends.
	/// </summary>
	[Client]
	public void SetShield(bool added, bool immediate = false)
	{
		if (!added)
		{
			if (GetActiveUnitStatesCount(UnitStateType.Shielded) != 0 ||
			    GetActiveUnitStatesCount(UnitStateType.ShieldedBy) != 0)
			{
				return;
			}
		}

		BaseUnitModel.SetShieldVisual(added, immediate);
	}

	/// <summary>
	/// The operation kind is ignored: each callback registers the item at that index, and
	/// out-of-range indexes are logged and dropped.
	/// </summary>
	[Client]
	private void AbilityRegisteredOnClient(SyncList<AbilityMetaData>.Operation op, int itemIndex)
	{
		if (itemIndex >= _abilitiesMetaData.Count || itemIndex < 0)
		{
			Debug.Log(string.Format("itemIndex out of range, max index: {0}, request index: {1}",
				_abilitiesMetaData.Count, itemIndex));
			return;
		}

		var ability = _abilitiesMetaData.GetItem(itemIndex);
		RegisterAbility(ability.Type, ability.Level);
		TryBindToModel();
	}

	/// <summary>
	/// Called both after each registration and when the count SyncVar changes, because either may
	/// arrive last.
	/// </summary>
	private void TryBindToModel()
	{
		if (!DidRegisterAllAbilities())
		{
			return;
		}

		if (_baseUnitModel != null)
		{
			_baseUnitModel.BindToUnit(this);
		}

		AllAbilitiesRegistered.SafeInvoke(true);
	}

	private bool DidRegisterAllAbilities()
	{
		// Same test as AreAbilitiesSynced; both are false while the synced count is zero.
		return _abilityCountSyncVar > 0 && _abilities.Count == _abilityCountSyncVar;
	}

	/// <summary>
	/// UNet does not assign the field when a hook is set, and OnDeserialize passes the value here,
	/// so the hook stores it itself before trying to bind.
	/// </summary>
	private void OnAbilityCountSyncVarChanged(byte newAbilityCount)
	{
		_abilityCountSyncVar = newAbilityCount;
		TryBindToModel();
	}

	/// <summary>
	/// Each ability, now or as it arrives, gets a button at its index, and all spawn counters are
	/// rebuilt, which needs a button for every registered ability index.
	/// </summary>
	[Client]
	public virtual void SetControlScheme()
	{
		ControlManager.instance.ClearAbilityButtons();
		AbilityRegisteredHandler((registeredAbility, abilityIndex) =>
		{
			ControlManager.instance.SetupAbilityButton(registeredAbility, abilityIndex);
			SetupSpawnAbilityCounters();
		});
	}

	/// <summary>
	/// Buttons show the counter container only for spawn abilities with a nonzero maximum.
	/// </summary>
	[Client]
	private void SetupSpawnAbilityCounters()
	{
		for (var i = 0; i < _abilities.Count; i++)
		{
			var ability = _abilities[i];
			var spawnAbility = ability as ISpawnAbility;
			if (spawnAbility != null)
			{
				spawnAbility.SetupAbilityCounter(ControlManager.instance.AbilityButtons[i].AbilityNumberCurrent,
					ControlManager.instance.AbilityButtons[i].AbilityNumberMax);
			}

			ControlManager.instance.AbilityButtons[i].AbilityNumberContainer.SetActive(
				spawnAbility != null && spawnAbility.MaxNumberOfObjects != 0);
		}
	}

	/// <summary>
	/// Minions and units with canvas setup turned off get no canvas. Non-owned artillery units
	/// anchor the canvas to the Damageable's transform, others to the model position. A name label
	/// is set only when PlayerName is not empty.
	/// </summary>
	[Client]
	private void SetupUnitCanvas()
	{
		if (IsMinion)
		{
			return;
		}
		
		if (!_shouldSetupCanvas)
		{
			return;
		}

		var prefabResName = Type.IsUnitTypeMonster() ? "MonsterUnitCanvas" : "ArmyUnitCanvas";
		var path = string.Format("{0}{1}", UNIT_CANVAS_PREFAB_PATH, prefabResName);
		var unitCanvasTemplate = Resources.Load<UnitCanvas>(path);
		_unitCanvas = Instantiate(unitCanvasTemplate);
		_unitCanvas.transform.SetParent(GameUIManager.instance.UnitCanvasContainer, false);
		var isArt = Type == UnitType.Artillery;
		Transform followTransform;
		if (isArt && !IsMine)
		{
			followTransform = Damageable.transform;
		}
		else
		{
			followTransform = _modelPosition;
		}

		_unitCanvas.SetFollowTarget(followTransform, this, UiOffset);
		SetHealthBar();

		if (!string.IsNullOrEmpty(PlayerName))
		{
			_nameCanvas = UnitCanvas.NameCanvas;
			_nameCanvas.Setup(PlayerName, isArt && IsMine);
		}
	}

	/// <summary>
	/// Client only. The bar shows and binds to Damageable for monsters, the own unit, tutorial
	/// units, session friends, or when the local player is on the monster selection; otherwise it
	/// is hidden.
	/// </summary>
	private void SetHealthBar()
	{
		if (!WelrenexNetworkManager.IsClient)
		{
			return;
		}

		if (_unitCanvas == null || _unitCanvas.HealthBar == null)
		{
			return;
		}

		if (IsMonster || IsMine || IsTutorialUnit || FriendStatusToLocalPlayer.HasValue || (PlayerControllerClient.Me && PlayerControllerClient.Me.UnitSelectionControllerClient.IsMonsterSelection))
		{
			_unitCanvas.HealthBar.SetShouldShowHealthBar(true);
			Damageable.SetHealthBar(_unitCanvas.HealthBar);
		}
		else
		{
			_unitCanvas.HealthBar.SetShouldShowHealthBar(false);
		}
	}

	private void DestroyUnitCanvas()
	{
		if (_unitCanvas != null)
		{
			Destroy(_unitCanvas.gameObject);
		}
	}

	/// <summary>
	/// Goes through the Network setters so name and game server id are marked dirty and sent;
	/// UnitEquippedItems stays server-side.
	/// </summary>
	[Server]
	public void Spawn(string playerName, int playerGameServerId, UnitEquippedItems unitEquippedItems)
	{
		NetworkPlayerName = playerName;
		UnitEquippedItems = unitEquippedItems;
		Network_gameServerIdSyncVar = playerGameServerId;
	}

	/// <summary>
	/// Non-positive durations are rejected. For example, Shield(3, unit 12) adds a Shielded state
	/// tagged with 12, adds the damage-received aura and removes that tagged state after 3 seconds.
	/// </summary>
	[Server]
	public void Shield(float duration, BaseUnit shieldedBy = null, BaseAbility shieldingAbility = null)
	{
		if (duration <= 0)
		{
			Debug.LogWarning("Attempted to shield unit for non positive duration.");
			return;
		}

		var shieldedByNetId = shieldedBy != null ? shieldedBy.netId.Value : 0;
		ChangeUnitState(true, UnitStateType.Shielded, shieldingAbility == null ? AbilityType.None : shieldingAbility.Type, shieldedByNetId);
		TemporalStatModifiers.AddAuraEffect(TemporalStatModifierType.DamageReceived, ShieldReceivingDamage);
		StartCoroutine(RemoveShield(duration, shieldedByNetId));
	}

	[Server]
	private IEnumerator RemoveShield(float duration, uint shieldedByNetId)
	{
		yield return new WaitForSeconds(duration);
		ChangeUnitState(false, UnitStateType.Shielded, affectingUnitNetId: shieldedByNetId);
		HandleShieldRemoval();
	}

	/// <summary>
	/// A null shielder is ignored. Adding applies the aura; removing drops the matching state and
	/// clears the aura only when no shield remains.
	/// </summary>
	[Server]
	public void SetShieldedBy(BaseUnit shieldedBy, AbilityType shieldAbilityType, bool isShielded)
	{
		if (shieldedBy == null)
		{
			return;
		}

		ChangeUnitState(isShielded, UnitStateType.ShieldedBy, shieldAbilityType, shieldedBy.netId.Value);

		if (!isShielded)
		{
			HandleShieldRemoval();
		}
		else
		{
			TemporalStatModifiers.AddAuraEffect(TemporalStatModifierType.DamageReceived, ShieldReceivingDamage);
		}
	}

	private void HandleShieldRemoval()
	{
		if (GetActiveUnitStatesCount(UnitStateType.Shielded) > 0 || GetActiveUnitStatesCount(UnitStateType.ShieldedBy) > 0)
		{
			return;
		}

		TemporalStatModifiers.RemoveAuraEffect(TemporalStatModifierType.DamageReceived, ShieldReceivingDamage);
	}

	/// <summary>
	/// CancelInvoke makes the newest call set the end time: a 2 second stun at t=0 followed by a 1
	/// second stun at t=1 ends at t=2.
	/// </summary>
	[Server]
	public void StunUnit(float duration, BaseAbility stunningAbility = null)
	{
		if (duration <= 0)
		{
			Debug.LogWarning("Attempted to stun unit for non positive duration.");
			return;
		}

		_isStunned = true;
		ChangeUnitState(true, UnitStateType.Stunned, affectingAbility: stunningAbility == null ? AbilityType.None : stunningAbility.Type);
		CancelInvoke("RemoveStun");
		Invoke("RemoveStun", duration);
	}

	/// <summary>
	/// Removes the first Stunned entry whose affecting unit id is 0, the id StunUnit stores.
	/// </summary>
	[Server]
	private void RemoveStun()
	{
		_isStunned = false;
		ChangeUnitState(false, UnitStateType.Stunned);
	}

	/// <summary>
	/// Server setup: view area, registration, deferred controller setup when no controller is bound
	/// yet, airborne state forwarding and lag compensation for non-static units.
	/// </summary>
	public override void OnStartServer()
	{
		base.OnStartServer();
		if (_networkViewArea)
		{
			_networkViewArea.Init(this);
		}

		UnitManager.RegisterUnit(this);
		if (PlayerController == null)
		{
			PlayerControllerAssigned += OnPlayerControllerAssignedServer;
		}
		else
		{
			OnStartServerWithPlayerController();
		}

		if (AirborneHandler != null)
		{
			AirborneHandler.AirborneStateChanged += OnAirborneStateChanged;
		}

		if (!Type.IsStaticUnit())
		{
			_lagCompensationEntity = new CobraLagCompensationEntity(this);
		}
	}

	/// <summary>
	/// Locks ability and movement input and sets speed and damage received to 0 for the lock length
	/// plus spawn delay; for example 2 seconds of lock and a 3 second delay give 5 seconds. An
	/// exact zero total adds nothing.
	/// </summary>
	public void HandleSpawnLock()
	{
		var duration = _spawnInputLockDuration + GetSpawnDelay();
		if (duration.Equals(0f))
		{
			return;
		}
		TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.AbilityInputLock, duration, 1f);
		TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.MovementInputLock, duration, 1f);
		TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.Speed, duration, 0f);
		TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.DamageReceived, duration, 0f);
	}

	/// <summary>
	/// Only army units get a delay, and only on their first spawn in the round, checked through the
	/// local client or the server controller; all other cases return 0.
	/// </summary>
	private float GetSpawnDelay()
	{
		return Type.IsArmyUnitType() && ((PlayerController && PlayerController.isLocalPlayer && PlayerControllerClient.Me.IsFirstSpawnInRound) || (WelrenexNetworkManager.IsServer && PlayerController && PlayerController.ServerController && PlayerController.ServerController.IsFirstSpawnInRound)) ? GlobalConfigManager.instance.ArmyUnitSpawnDelay : 0f;
	}

	private void OnAirborneStateChanged(bool isAirborne)
	{
		ChangeUnitState(isAirborne, UnitStateType.Airborne);
	}

	/// <summary>
	/// Unsubscribes itself so the deferred setup runs once.
	/// </summary>
	[Server]
	private void OnPlayerControllerAssignedServer(BasePlayerController basePlayerController)
	{
		PlayerControllerAssigned -= OnPlayerControllerAssignedServer;
		OnStartServerWithPlayerController();
	}

	/// <summary>
	/// Army units gain a shield for the configured invulnerability time once the spawn lock ends.
	/// Human players with a score tracker get army or monster round data seeded with the tracker's
	/// rewards.
	/// </summary>
	[Server]
	protected virtual void OnStartServerWithPlayerController()
	{
		if (WelrenexNetworkManager.IsClient)
		{
			SetVisibility(true);
		}
		HandleSpawnLock();
		if (IsArmy && GlobalConfigManager.instance.ArmySpawnInvulnerabilityTime > 0)
		{
			PromiseUtils.WaitFor(_spawnInputLockDuration + GetSpawnDelay())
				.Done(() => Shield(GlobalConfigManager.instance.ArmySpawnInvulnerabilityTime));
		}

		var scoreTracker = PlayerController.ServerController.PlayerScoreSessionProgressTracker;
		if (scoreTracker != null && !IsBotPlayer)
		{
			BaseUnitRoundData = IsArmy
				? new ArmyUnitRoundData(this, scoreTracker.TotalRewards) as BaseUnitRoundData
				: new MonsterUnitRoundData(this, scoreTracker.TotalRewards) as BaseUnitRoundData;
		}
	}

	/// <summary>
	/// Destroys the behaviour tree component so it stops acting after death.
	/// </summary>
	[Server]
	protected virtual void UnitDiedOnServer()
	{
		Destroy(GetComponent<BehaviorTree>());
	}

	/// <summary>
	/// This and the following Register methods raise their event on the server only when someone
	/// listens and the amount or time is positive.
	/// </summary>
	[Server]
	public void RegisterStunnedEnemy(BaseUnit target, BaseAbility ability, float stunTime)
	{
		if (!isServer || StunnedEnemy == null || stunTime <= 0.0f)
		{
			return;
		}

		StunnedEnemy(target, ability, stunTime);
	}

	[Server]
	public void RegisterBuffedAlly(BaseUnit target, BaseAbility ability, float buffTime)
	{
		if (!isServer || BuffedAlly == null || buffTime <= 0.0f)
		{
			return;
		}

		BuffedAlly(target, ability, buffTime);
	}

	[Server]
	public void RegisterDamageAbsorbed(BaseAbility ability, float damageAbsorbedAmount)
	{
		if (!isServer || DamageAbsorbed == null || damageAbsorbedAmount <= 0.0f)
		{
			return;
		}

		DamageAbsorbed(ability, damageAbsorbedAmount);
	}

	/// <summary>
	/// Reorders the arguments to match FrozeEnemyDelegate, which takes freezeTime first.
	/// </summary>
	[Server]
	public void RegisterFrozeEnemy(BaseUnit target, BaseAbility ability, float freezeAmount, float freezeTime)
	{
		if (!isServer || FrozeEnemy == null || freezeTime <= 0)
		{
			return;
		}

		FrozeEnemy(target, ability, freezeTime, freezeAmount);
	}

	[Server]
	public void RegisterDamageCausedByUnit(BaseAbility ability, float actualDamage, Damageable target)
	{
		if (!isServer)
		{
			return;
		}

		DamageInflicted.SafeInvoke(ability, actualDamage, target, true);
	}

	[Server]
	public void RegisterDestructionCausedByUnit(BaseAbility ability, Damageable target)
	{
		if (!isServer)
		{
			return;
		}

		DestructionCaused.SafeInvoke(ability, target, true);
	}

	/// <summary>
	/// Instantiates the prefab under the unit at zero local offset, binds it to the owner's
	/// connection when a controller exists, network-spawns it and stores it as local or remote
	/// handler.
	/// </summary>
	[Server]
	protected void RegisterNetworkedUnitHandler(BaseNetworkedUnit networkedUnitPrefab)
	{
		if (networkedUnitPrefab == null)
		{
			return;
		}

		var networkedUnit = Instantiate(networkedUnitPrefab);
		networkedUnit.transform.SetParent(transform);
		networkedUnit.transform.localPosition = Vector3.zero;
		if (PlayerController != null)
		{
			networkedUnit.BindToPlayerConnection(PlayerController.connectionToClient, false);
		}

		NetworkServer.Spawn(networkedUnit.gameObject);
		var asLocal = networkedUnit as LocalNetworkedUnit;
		if (asLocal != null)
		{
			LocalNetworkedUnit = asLocal;
		}
		else
		{
			var asRemote = networkedUnit as RemoteNetworkedUnit;
			if (asRemote != null)
			{
				RemoteNetworkedUnit = asRemote;
			}
		}
	}

	/// <summary>
	/// Rebinds every networked unit child to the current controller's connection, using the call's
	/// default for the second argument.
	/// </summary>
	[Server]
	public void RebindNetworkUnitHandlers()
	{
		var networkedUnits = GetComponentsInChildren<BaseNetworkedUnit>();
		foreach (var networkedUnit in networkedUnits)
		{
			networkedUnit.BindToPlayerConnection(PlayerController.connectionToClient);
		}
	}

	/// <summary>
	/// On a host the Network setter runs the count hook at once, so local binding happens without
	/// waiting for deserialization.
	/// </summary>
	[Server]
	public void SetAbilityCount(int count)
	{
		Network_abilityCountSyncVar = (byte)count;
	}

	[Server]
	public void MarkAllAbilitiesRegistered()
	{
		AllAbilitiesRegistered.SafeInvoke(true);
	}

	/// <summary>
	/// Ignored unless the game is running and the unit is alive. The command's frame seeds the
	/// deterministic random so every side rolls the same values. Abilities tick before the unit's
	/// own Tick, view area updates only on first execution, and PostInput fires last.
	/// </summary>
	public virtual void HandleInput(PlayerInputCommandInput input, bool isFirstExecution)
	{
		if (CobraStateMachine.Instance.GameState != GameStateType.Running || !Damageable.IsAlive)
		{
			return;
		}

		if (!input.DoesContainData)
		{
			NoInputDuration += Time.fixedDeltaTime;
		}

		LastPlayerInput = input;

		DeterminsticNetworkRandom.SetSeed((uint)input.Frame);
		if (AirborneHandler != null && AirborneHandler.IsAirborne)
		{
			TryControlGameBoundaries(input, isFirstExecution);
		}

		TickAbilities(isFirstExecution);
		Tick(input, isFirstExecution);
		if (isFirstExecution)
		{
			SetViewArea(input);
		}

		PostInput.SafeInvoke(input, isFirstExecution, true);
	}

	/// <summary>
	/// The controlling side writes the crosshair position into the command; other sides move their
	/// crosshair to the received target, with a zero target treated as no target.
	/// </summary>
	private void HandleArtilleryInput(PlayerInputCommandInput input)
	{
		if (!Crosshair)
		{
			return;
		}

		if (HasControl)
		{
			if (IsArtilleryMode)
			{
				input.Target = Crosshair.transform.position.ToVector2();
			}
		}
		else
		{
			if (input.Target != Vector2.zero)
			{
				Crosshair.transform.position = input.Target.AsVector3();
			}
		}
	}

	/// <summary>
	/// Only on the controlling side's first execution, and not while forward boosters run. No
	/// target writes short.MaxValue, which HandleInputRotation treats as no rotation.
	/// </summary>
	private void TryFaceAutoAimDirection(PlayerInputCommandInput input, bool isFirstExecution)
	{
		if (_autoAimComponent == null)
		{
			return;
		}

		if (!ShouldFaceAutoAimDirection)
		{
			return;
		}

		if (!HasControl)
		{
			return;
		}

		if (!isFirstExecution)
		{
			return;
		}

		if (_temporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.ForwardBoosters) > 0)
		{
			return;
		}

		if (_autoAimTarget == null)
		{
			input.Rotation = short.MaxValue;
		}
		else
		{
			input.Rotation = (_autoAimTarget.position - transform.position).normalized.AsShortAngle();
		}
	}

	public void TickAbilities(bool isFirstExecution)
	{
		for (var i = 0; i < _abilities.Count; i++)
		{
			_abilities[i].Tick(isFirstExecution);
		}
	}

	/// <summary>
	/// Artillery mode centres the view on the crosshair, moving the client camera target too;
	/// otherwise the subclass-provided view area is used.
	/// </summary>
	private void SetViewArea(PlayerInputCommandInput input)
	{
		var viewArea = IsArtilleryMode ? GetCrosshairViewArea() : GetViewArea(input);
		if (IsArtilleryMode && isClient && CameraFollowTransform != null)
		{
			CameraFollowTransform.position = viewArea;
		}

		if (isServer && _networkViewArea != null)
		{
			_networkViewArea.transform.position = viewArea;
		}
	}

	private Vector3 GetCrosshairViewArea()
	{
		return Crosshair.transform.position;
	}

	protected virtual Vector3 GetViewArea(PlayerInputCommandInput input)
	{
		return transform.position;
	}

	/// <summary>
	/// Friction and modifier timers advance even while stunned; everything input-driven after the
	/// stun check is skipped.
	/// </summary>
	private void Tick(PlayerInputCommandInput input, bool isFirstExecution)
	{
		HandleForcedVelocityDecrease(input);
		_temporalStatModifiers.Tick();
		if (_isStunned)
		{
			return;
		}

		HandleArtilleryInput(input);
		TryFaceAutoAimDirection(input, isFirstExecution);
		TryActivateAbility(input, isFirstExecution);
		HandleInputRotation(input, isFirstExecution);
		Move(input);
	}

	/// <summary>
	/// A RotationLock of exactly 1 blocks rotation, and artillery aiming takes over next. Otherwise
	/// turn-speed units lerp, and instant-turn units take the aim rotation, then the movement
	/// angle, each ignored when equal to short.MaxValue.
	/// </summary>
	protected virtual void HandleInputRotation(PlayerInputCommandInput input, bool isFirstExecution)
	{
		var rotationLock = TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.RotationLock);
		if (rotationLock.Equals(1))
		{
			return;
		}

		if (TryHandleArtilleryModeInputRotation(input))
		{
			return;
		}

		var rotation = transform.eulerAngles;

		if (HasTurnSpeed)
		{
			rotation.y = GetEvaluatedLerpedAngle(rotation, input);
		}
		else if (input.Rotation != short.MaxValue)
		{
			rotation.y = input.Rotation;
		}
		else if (input.MovementAngle != short.MaxValue)
		{
			rotation.y = input.MovementAngle;
		}

		transform.eulerAngles = rotation;
	}

	// This method will get the evaluated angle and lerps it towards the target angle
	private float GetEvaluatedLerpedAngle(Vector3 rotation, PlayerInputCommandInput input)
	{
		// Turns a fixed number of degrees per step: the step's degrees divided by the remaining
		// difference gives the lerp fraction. With turn speed 200, speed modifier 1, freeze 0 and
		// a 0.05 network delta, the step is 10 degrees; a 90 degree gap gives about 0.11. Gaps
		// under 10 degrees give a fraction above 1, which LerpAngle clamps, snapping to the
		// target.
		if (!HasTurnSpeed || !input.HasMovementData)
		{
			return rotation.y;
		}

		var deltaAngle = Mathf.DeltaAngle(input.MovementAngle, rotation.y);
		if (deltaAngle.ApproxZero())
		{
			return rotation.y;
		}

		var lerpAmount = Mathf.Abs((_rotationTurnSpeed * _temporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Speed) * (1 - _temporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Freeze)) * WelrenexNetworkManager.NetworkDeltaTime) / deltaAngle);
		rotation.y = Mathf.LerpAngle(rotation.y, input.MovementAngle, lerpAmount);
		return rotation.y;
	}

	/// <summary>
	/// Faces the aimed target in artillery mode; returns false when not in that mode or the target
	/// equals the unit's position.
	/// </summary>
	private bool TryHandleArtilleryModeInputRotation(PlayerInputCommandInput input)
	{
		if (!IsArtilleryMode || input.TargetAsVector3 == transform.position)
		{
			return false;
		}
		transform.forward = (input.TargetAsVector3 - transform.position).normalized;
		return true;
	}

	/// <summary>
	/// A positive MovementLock skips movement. After moving, y is forced to 0 so the unit stays on
	/// the ground plane.
	/// </summary>
	protected virtual void Move(PlayerInputCommandInput input)
	{
		if (_temporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.MovementLock) > 0f) //Check if this unit is movement locked
		{
			return;
		}

		if (TryHandleArtilleyModeMove(input))
		{
			return;
		}

		MovementLogic(input);

		var pos = transform.position;
		pos.y = 0;
		transform.position = pos;
	}

	/// <summary>
	/// In artillery mode the unit itself never moves; the controlling side moves the crosshair
	/// instead.
	/// </summary>
	private bool TryHandleArtilleyModeMove(PlayerInputCommandInput input)
	{
		if (!IsArtilleryMode)
		{
			return false;
		}

		if (HasControl)
		{
			Crosshair.Move(input);
		}
		
		return true;
	}

	/// <summary>
	/// Forced velocity wins, then forward boosters, then forward motion for turn-speed units with
	/// input, then direct input unless MovementInputLock is set. The result is scaled by network
	/// delta, speed modifier and freeze: speed 6, delta 0.05, speed 1 and freeze 0.5 move 0.15
	/// units. A zero move returns; otherwise the CharacterController moves when present, else the
	/// transform.
	/// </summary>
	protected virtual void MovementLogic(PlayerInputCommandInput input)
	{
		var direction = Vector3.zero;

		if (_velocity.magnitude > 0)
		{
			// move forcefully!
			direction = Velocity.AsVector3();
		}
		else
		{
			if (_temporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.ForwardBoosters) > 0)
			{
				direction = transform.forward*CalculatedMovementSpeed*
				            _temporalStatModifiers.GetTemporalStatModifierCurrentValue(
					            TemporalStatModifierType.ForwardBoosters);
			}
			else if (HasTurnSpeed && input.HasMovementData)
			{
				direction = transform.forward * CalculatedMovementSpeed;
			}
			else
			{
				if (_temporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.MovementInputLock) == 0)
				{
					direction = input.MovementDirection*_calculatedMovementSpeed;
				}
			}
		}

		direction *= WelrenexNetworkManager.NetworkDeltaTime *
		             _temporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Speed) *
		             (1 - _temporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Freeze));
		if (direction.magnitude <= 0)
		{
			return;
		}

		if (_characterController != null)
		{
			_characterController.Move(direction);
		}
		else
		{
			transform.position += direction;
		}
	}

	/// <summary>
	/// Decays forced velocity by the friction fraction each tick and snaps it to zero at or below
	/// the minimum; with friction 0.2 and minimum 0.8, a velocity of 2 becomes 1.6, 1.28, 1.024,
	/// then 0.82, then zero at 0.655.
	/// </summary>
	protected virtual void HandleForcedVelocityDecrease(PlayerInputCommandInput input)
	{
		if (_velocity == Vector2.zero)
		{
			return;
		}

		_velocity *= 1 - _forcedVelocityFriction;
		if (_velocity.magnitude <= _minimumVelocity)
		{
			_velocity = Vector2.zero;
		}
	}

	/// <summary>
	/// The clamped ratio is applied to every ability's cooldown, so later registered abilities keep
	/// their own ratio.
	/// </summary>
	public void SetAbilityCooldownRatio(float ratio)
	{
		ratio = Mathf.Clamp(ratio, MinimumCooldownRatio, MaximumCooldownRatio);
		foreach (var ability in _abilities)
		{
			ability.Cooldown.SetCooldownRatio(ratio);
		}
	}

	#region events

	public event Action<PlayerInputCommandInput, bool> PostInput;

	public event Action<BasePlayerController> PlayerControllerAssigned;

	/// <summary>
	/// Fired on server when an ability deals damage projected towards a unit, regardless of its destruction state (will be called more than once if the object survives first hit).
	/// </summary>
	public event Action<BaseAbility, float, Damageable> DamageInflicted;
	public event FrozeEnemyDelegate FrozeEnemy;
	public event DurationDelegate StunnedEnemy;
	public event DurationDelegate BuffedAlly;
	/// <summary>
	/// Fired on server when an ability's damage projected towards a unit, will be called only when the unit is destroyed
	/// </summary>
	public event Action<BaseAbility, Damageable> DestructionCaused;
	public event Action FlaggedAsLocalPlayerUnit;
	public event Action<bool> CloakStateChanged;
	public event Action<BaseAbility, float> ScoreIncrease;
	public event Action<BaseAbility, float> DamageAbsorbed;
	public event UnitStateChangedDelegate UnitStateChanged;

	public event Action<string> UnitNetworkedAnimatorTriggered;

	/// <summary>
	/// Private so only AbilityRegisteredHandler can subscribe, keeping its replay-then-subscribe
	/// order.
	/// </summary>
	private event Action<BaseAbility, int> AbilityRegistered;
	public event UnitDestroyed Destroyed;
	public event Action<BaseUnit, bool> UnitVisibilityChanged;
	public event Action AllAbilitiesRegistered;
	public event Action<bool> ArtilleryModeSet;

	/// <summary>
	/// Called from both OnNetworkDestroy and OnInternalDestroy so no subscriber keeps being called
	/// on a destroyed unit.
	/// </summary>
	private void ClearEventListeners()
	{
		PostInput = null;
		PlayerControllerAssigned = null;
		DamageInflicted = null;
		DestructionCaused = null;
		FlaggedAsLocalPlayerUnit = null;
		CloakStateChanged = null;
		ScoreIncrease = null;
		UnitStateChanged = null;
		UnitVisibilityChanged = null;
		UnitNetworkedAnimatorTriggered = null;
		FrozeEnemy = null;
		StunnedEnemy = null;
		BuffedAlly = null;
		DamageAbsorbed = null;
		AbilityRegistered = null;
		AllAbilitiesRegistered = null;
		ArtilleryModeSet = null;
	}
	#endregion

	#region Network
	/// <summary>
	/// Empty hook for subclasses.
	/// </summary>
	public virtual void OnSynced()
	{
		
	}
	#endregion

	/// <summary>
	/// Each Network setter passes the dirty bit that OnSerialize and OnDeserialize use for that
	/// field.
	/// </summary>
	public bool NetworkUnitSpawnedSyncVar
	{
		get { return UnitSpawnedSyncVar; }
		set { SetSyncVar(value, ref UnitSpawnedSyncVar, 8u); }
	}

	public string NetworkPlayerName
	{
		get
		{
			return PlayerName;
		}
		[param: System.Runtime.InteropServices.In] set
		{
			SetSyncVar(value, ref PlayerName, 1u);
		}
	}

	public byte Network_abilityCountSyncVar
	{
		get
		{
			return _abilityCountSyncVar;
		}
		[param: System.Runtime.InteropServices.In] set
		{
			// On a host the hook runs locally before storing, guarded so a hook that sets the
			// property again does not recurse.
			if (NetworkServer.localClientActive && !base.syncVarHookGuard)
			{
				base.syncVarHookGuard = true;
				OnAbilityCountSyncVarChanged(value);
				base.syncVarHookGuard = false;
			}
			SetSyncVar(value, ref _abilityCountSyncVar, 2u);
		}
	}

	public int Network_gameServerIdSyncVar
	{
		get
		{
			return _gameServerIdSyncVar;
		}
		[param: System.Runtime.InteropServices.In] set
		{
			SetSyncVar(value, ref _gameServerIdSyncVar, 4u);
		}
	}

	#region Code Generation

	/// <summary>
	/// Keys linking the RPC and target RPC to their invoker delegates; the same values are written
	/// into outgoing messages.
	/// </summary>
	private static int kRpcRpcBuffReceived = 1561300142;
	private static int kTargetRpcTargetSpawnCountChanged = 466181824;

	/// <summary>
	/// Registers both invokers under their keys so incoming RPC messages reach this class.
	/// </summary>
	static BaseUnit()
	{
		RegisterRpcDelegate(typeof(BaseUnit), kRpcRpcBuffReceived, InvokeRpcRpcBuffReceived);
		RegisterRpcDelegate(typeof(BaseUnit), kTargetRpcTargetSpawnCountChanged, InvokeRpcTargetSpawnCountChanged);
		NetworkCRC.RegisterBehaviour("BaseUnit", 0);
	}

	/// <summary>
	/// Reads arguments in the order CallRpcBuffReceived writes them, a bool then a float.
	/// </summary>
	protected static void InvokeRpcRpcBuffReceived(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcBuffReceived called on server.");
			return;
		}

		((BaseUnit)obj).RpcBuffReceived(reader.ReadBoolean(), reader.ReadSingle());
	}

	/// <summary>
	/// Server only. Writes the message header, RPC key, this object's netId and the two arguments,
	/// then sends on channel 5 to match the attribute.
	/// </summary>
	public void CallRpcBuffReceived(bool isPositive, float buffDuration)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcBuffReceived called on client.");
			return;
		}

		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcBuffReceived);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(isPositive);
		networkWriter.Write(buffDuration);
		SendRPCInternal(networkWriter, 5, "RpcBuffReceived");
	}

	/// <summary>
	/// Arguments arrive as packed integers and are cut back to bytes, matching
	/// CallTargetSpawnCountChanged.
	/// </summary>
	protected static void InvokeRpcTargetSpawnCountChanged(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("TargetRPC TargetSpawnCountChanged called on server.");
			return;
		}
		((BaseUnit)obj).TargetSpawnCountChanged(ClientScene.readyConnection, (byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// Same layout as the buff RPC, but sent only to the given connection on channel 0, with both
	/// bytes packed.
	/// </summary>
	public void CallTargetSpawnCountChanged(NetworkConnection connection, byte abilityIndex, byte spawnCount)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("TargetRPC Function TargetSpawnCountChanged called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)kTargetRpcTargetSpawnCountChanged);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)abilityIndex);
		networkWriter.WritePackedUInt32((uint)spawnCount);
		SendTargetRPCInternal(connection, networkWriter, 0, "TargetSpawnCountChanged");
	}

	/// <summary>
	/// A full update writes all four fields. Otherwise the dirty mask is written once before the
	/// first changed field, followed by each changed field in bit order; with bits 2 and 8 dirty
	/// that is mask 10, the ability count and the spawned flag. With nothing dirty a zero mask is
	/// still written and false returned.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		if (forceAll)
		{
			writer.Write(PlayerName);
			writer.WritePackedUInt32((uint)_abilityCountSyncVar);
			writer.WritePackedUInt32((uint)_gameServerIdSyncVar);
			writer.Write(UnitSpawnedSyncVar);
			return true;
		}
		bool result = false;
		if ((base.syncVarDirtyBits & 1u) != 0)
		{
			if (!result)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				result = true;
			}
			writer.Write(PlayerName);
		}
		if ((base.syncVarDirtyBits & 2u) != 0)
		{
			if (!result)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				result = true;
			}
			writer.WritePackedUInt32((uint)_abilityCountSyncVar);
		}
		if ((base.syncVarDirtyBits & 4u) != 0)
		{
			if (!result)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				result = true;
			}
			writer.WritePackedUInt32((uint)_gameServerIdSyncVar);
		}
		if ((base.syncVarDirtyBits & 8u) != 0)
		{
			if (!result)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				result = true;
			}
			writer.Write(UnitSpawnedSyncVar);
		}
		if (!result)
		{
			writer.WritePackedUInt32(base.syncVarDirtyBits);
		}
		return result;
	}

	/// <summary>
	/// Mirrors OnSerialize's order; the ability count goes through its hook so binding can run when
	/// it arrives.
	/// </summary>
	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		if (initialState)
		{
			PlayerName = reader.ReadString();
			_abilityCountSyncVar = (byte)reader.ReadPackedUInt32();
			_gameServerIdSyncVar = (int)reader.ReadPackedUInt32();
			UnitSpawnedSyncVar = reader.ReadBoolean();
			return;
		}
		int num = (int)reader.ReadPackedUInt32();
		if ((num & 1) != 0)
		{
			PlayerName = reader.ReadString();
		}
		if ((num & 2) != 0)
		{
			OnAbilityCountSyncVarChanged((byte)reader.ReadPackedUInt32());
		}
		if ((num & 4) != 0)
		{
			_gameServerIdSyncVar = (int)reader.ReadPackedUInt32();
		}
		if ((num & 8) != 0)
		{
			UnitSpawnedSyncVar = reader.ReadBoolean();
		}
	}

	#endregion
}
