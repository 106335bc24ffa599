/*
 * Server and client behaviour shared by monster units: it tracks minions, reacts to a burrow
 * ability and recharges a single ultimate ability. Abilities arrive through OnAbilityRegistered,
 * which hooks burrow events on every peer and, on the server only, the ultimate recharge and the
 * start of a burrow exit. The server then broadcasts that start by RPC to the other clients.
 * Ground units touched by the monster's collider are damaged and shoved on the server, because
 * pure clients remove the collision handler. On death the monster loses its physics components,
 * and on the server its minions are killed.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Data;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.UI;
using Assets.Scripts.Managers;
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;
using Assets.Scripts.Types;
using Assets.Scripts.Units.Monster;
using UnityEngine.Networking;

[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
[Skip]
public abstract class BaseMonster : BaseUnit
{
	/// <summary>
	/// The one ultimate ability found on the server; destruction caused by any other ability lowers
	/// its cooldown.
	/// </summary>
	private Assets.Scripts.Abilities.BaseAbility _ultimateAbility;

	/// <summary>
	/// Speed given to a stepped-on unit after the damage; zero or less turns the shove off.
	/// </summary>
	[UnityEngine.SerializeField]
	[Newtonsoft.Json.JsonProperty]
	private float _stepGroundUnitShoveForce = 50f;

	[UnityEngine.SerializeField]
	[Newtonsoft.Json.JsonProperty]
	private Assets.Scripts.Data.DynamicDamageAmount _groundUnitStepDamage = new Assets.Scripts.Data.DynamicDamageAmount(Assets.Scripts.Types.UnitMetaType.Monster, 0.2f);

	[UnityEngine.SerializeField]
	[UnityEngine.Tooltip("Directives for minion AI")]
	private InfluenceMapDirectives _minionInfluenceDirectives;

	/// <summary>
	/// Hash id that ties the burrow-exit RPC to its handler; it is set in the static constructor.
	/// </summary>
	private static int kRpcRpcBurrowAbilityOnStartExitBurrow;

	/// <summary>
	/// Minions registered through MinionCreated and removed again by MinionDied when they die.
	/// </summary>
	public System.Collections.Generic.List<Assets.Scripts.Units.Monster.BaseMinion> Minions { get; private set; }

	public InfluenceMapDirectives MinionInflunceDirectives
	{
		get
		{
			return _minionInfluenceDirectives;
		}
	}

	public bool IsBurrowed { get; private set; }

	/// <summary>
	/// Raised with true on entering a burrow and false on leaving it; cleared on death and on
	/// destroy so subscribers are released.
	/// </summary>
	public event System.Action<BaseMonster, bool> BurrowedStateChanged;

	protected BaseMonster()
	{
	}

	public static event System.Action<BaseMonster> MonsterJoinedClient;

	protected override void Awake()
	{
		base.Awake();
		this.Minions = new System.Collections.Generic.List<Assets.Scripts.Units.Monster.BaseMinion>();
		// On death, the collider and rigidbody are removed so the body no longer blocks or
		// simulates, and burrow listeners are dropped.
		this.Damageable.Died += delegate(Damageable _)
		{
			UnityEngine.Object.Destroy(base.GetComponent<CapsuleCollider>());
			UnityEngine.Object.Destroy(base.GetComponent<Rigidbody>());
			this.BurrowedStateChanged = null;
		};
	}

	protected override void OnAbilityRegistered(Assets.Scripts.Abilities.BaseAbility ability)
	{
		base.OnAbilityRegistered(ability);
		this.TryRegisterUltimateRechargeListener(ability);
		this.TryListenToBurrowAbility(ability);
	}

	protected override void TryAnimateDeath()
	{
		base.TryAnimateDeath();
		Assets.Scripts.Data.CameraShakeData.TryShake(base.gameObject, null);
	}

	private void TryListenToBurrowAbility(Assets.Scripts.Abilities.BaseAbility ability)
	{
		Assets.Scripts.Abilities.MonsterBurrowAbility monsterBurrowAbility = ability as Assets.Scripts.Abilities.MonsterBurrowAbility;
		if (monsterBurrowAbility == null)
		{
			return;
		}
		monsterBurrowAbility.EnterBurrow += this.OnBurrowAbilityOnEnterBurrow;
		monsterBurrowAbility.ExitBurrow += this.OnBurrowAbilityOnExitBurrow;
		// Only the server relays the start of a burrow exit, since the RPC it triggers can only be
		// sent while a server is active.
		if (base.isServer)
		{
			monsterBurrowAbility.StartExitBurrow += this.BurrowAbilityOnStartExitBurrow;
		}
	}

	private void TryRegisterUltimateRechargeListener(Assets.Scripts.Abilities.BaseAbility ability)
	{
		if (!base.isServer)
		{
			return;
		}
		if (!ability.IsUltimate)
		{
			return;
		}
		// A second ultimate is rejected with an error, so the recharge listener is subscribed once
		// and the first ultimate keeps it.
		if (this._ultimateAbility != null)
		{
			UnityEngine.Debug.LogError(string.Format("Monster {0} has more than 1 ultimate!", base.name));
			return;
		}
		this._ultimateAbility = ability;
		DestructionCaused += this.OnDestructionCausedCheckForUltimateRecharge;
	}

	[UnityEngine.Networking.ClientRpcAttribute(channel = 4)]
	private void RpcBurrowAbilityOnStartExitBurrow()
	{
		// Runs only on remote observers: the owning client and the server skip it, as does an
		// already destroyed object.
		if (!base.gameObject || !this || !base.transform || (this.IsMine || base.isServer))
		{
			return;
		}
		// The ability lookup needs the synced ability set; otherwise the call is logged and
		// dropped.
		if (!this.AreAbilitiesSynced())
		{
			UnityEngine.Debug.LogErrorFormat("Tried to call RpcBurrowAbilityOnStartExitBurrow but not all abilities are synced, Name: {0}, Unit: {1}, isBot: {2}", new object[]
			{
				this.PlayerName,
				this.Type,
				this.IsBotPlayer
			});
			return;
		}
		Assets.Scripts.Abilities.MonsterBurrowAbility abilityAbstract = base.GetAbility<Assets.Scripts.Abilities.MonsterBurrowAbility>(false);
		if (abilityAbstract == null)
		{
			return;
		}
		// The exit runs as a coroutine on this monster, so Unity stops it if the object is
		// disabled or destroyed.
		base.StartCoroutine(abilityAbstract.ExitBurrowMode(true));
	}

	private void OnBurrowAbilityOnExitBurrow()
	{
		// The unit canvas is shown again, whatever hid it when the burrow was entered.
		if (base.isClient && this.UnitCanvas && this.UnitCanvas.gameObject)
		{
			this.UnitCanvas.gameObject.SetActive(true);
		}
		this.IsBurrowed = false;
		BurrowedStateChanged.SafeInvoke(this, false, true);
	}

	protected override void UnitDiedOnServer()
	{
		base.UnitDiedOnServer();
		// Each minion is unhooked before it is killed, so MinionDied, which removes entries from
		// Minions, cannot change the list during this foreach.
		foreach (Assets.Scripts.Units.Monster.BaseMinion minion in this.Minions)
		{
			minion.Damageable.Died -= this.MinionDied;
			minion.Damageable.Kill(false);
		}
	}

	private void OnBurrowAbilityOnEnterBurrow()
	{
		this.IsBurrowed = true;
		// The canvas is hidden only when this client has no player controller or unit, or its unit
		// is army; a client whose unit is not army keeps seeing it.
		if (base.isClient && this.UnitCanvas && (Assets.Scripts.Player.Controller.PlayerControllerClient.Me == null || Assets.Scripts.Player.Controller.PlayerControllerClient.Me.Unit == null || Assets.Scripts.Player.Controller.PlayerControllerClient.Me.Unit.IsArmy))
		{
			this.UnitCanvas.gameObject.SetActive(false);
		}
		BurrowedStateChanged.SafeInvoke(this, true, true);
	}

	public override void OnStartClient()
	{
		base.OnStartClient();
		// Pure clients drop the collision handler, which leaves step damage to the server, where
		// OnStartServer subscribes to it.
		if (!base.isServer)
		{
			UnityEngine.Object.Destroy(base.GetComponent<UnitCollisionHandler>());
		}
	}

	public override void OnStartServer()
	{
		base.OnStartServer();
		// Spawns facing 90 degrees around the vertical axis.
		base.transform.rotation = Quaternion.Euler(new Vector3(0f, 90f, 0f));
		UnitCollisionHandler collisionHandler = base.GetComponent<UnitCollisionHandler>();
		if (collisionHandler)
		{
			collisionHandler.Collided += this.MonsterColliderOnCollided;
		}
		else
		{
			UnityEngine.Debug.LogError("Missing component UnitCollisionHandler on monster");
		}
	}

	private void OnDestructionCausedCheckForUltimateRecharge(Assets.Scripts.Abilities.BaseAbility baseAbility, Damageable damageable)
	{
		// Destruction caused by the ultimate itself never shortens its own cooldown.
		if (baseAbility == this._ultimateAbility)
		{
			return;
		}
		float cooldownReduction;
		// Destroying something that belongs to a unit lowers the cooldown by 1, anything else by
		// 0.2; e.g. two units and five props give 2 + 5 × 0.2 = 3.
		if (damageable.BaseUnit != null)
		{
			cooldownReduction = 1f;
		}
		else
		{
			cooldownReduction = 0.2f;
		}
		this._ultimateAbility.Cooldown.CurrentCooldown -= cooldownReduction;
	}

	private void BurrowAbilityOnStartExitBurrow()
	{
		this.CallRpcBurrowAbilityOnStartExitBurrow();
	}

	private void MonsterColliderOnCollided(UnityEngine.Collider other)
	{
		// The damageable may sit on the touched object or on any of its children.
		Damageable steppedOn = other.transform.GetComponentInChildren<Damageable>();
		if (steppedOn == null)
		{
			return;
		}
		BaseUnit baseUnit = steppedOn.BaseUnit;
		// A damageable without a BaseUnit, an invulnerable unit and a unit flagged as not
		// steppable are all ignored.
		if (baseUnit == null || baseUnit.IsInvulnerable || !baseUnit.CanBeSteppedOnByMonster)
		{
			return;
		}
		Assets.Scripts.Managers.DamageManager.ApplyDamage(null, this, steppedOn, this._groundUnitStepDamage.CalculatedDamage);
		// There is no shove when the force is disabled or the step killed the unit.
		if (this._stepGroundUnitShoveForce <= 0f || !steppedOn.IsAlive)
		{
			return;
		}
		// The offset is normalised, so the push always has the configured strength (50 by
		// default), whatever the distance.
		Vector3 awayFromMonster = steppedOn.transform.position - base.transform.position;
		steppedOn.BaseUnit.SetForcedVelocity(awayFromMonster.normalized.ToVector2() * this._stepGroundUnitShoveForce);
	}

	protected override Vector3 GetViewArea(Assets.Scripts.Networking.V2.Player.PlayerInputCommandInput input)
	{
		// The camera target leads the monster in the input direction, scaled by
		// CameraFollowDistanceMultiplier, plus the fixed follow offset.
		return base.transform.position + input.MovementDirection * this.CameraFollowDistanceMultiplier + OriginalCameraFollowDelta;
	}

	public override void FlagAsPlayerOwnedUnit()
	{
		base.FlagAsPlayerOwnedUnit();
		// On clients, the off-screen indicator is pointed at the defense point for the player who
		// owns this monster.
		if (WelrenexNetworkManager.IsClient)
		{
			MonoSingleton<Assets.Scripts.UI.OutOfScreenIndicatorManager>.instance.BindToTarget(DefensePoint.Instance.transform);
		}
	}

	protected override void OnInternalDestroy()
	{
		base.OnInternalDestroy();
		this.BurrowedStateChanged = null;
	}

	public void MinionCreated(Assets.Scripts.Units.Monster.BaseMinion minion)
	{
		// Null minions are ignored; each accepted one is listed and watched for its death.
		if (minion == null)
		{
			return;
		}
		this.Minions.Add(minion);
		minion.Damageable.Died += this.MinionDied;
	}

	private void MinionDied(Damageable minionDamageable)
	{
		// Looks up the minion component on the dead object; if it is not listed, Remove just
		// returns false.
		this.Minions.Remove(minionDamageable.GetComponent<Assets.Scripts.Units.Monster.BaseMinion>());
	}

	protected override void OnStartClientWithLocalPlayerControllerAssigned()
	{
		base.OnStartClientWithLocalPlayerControllerAssigned();
		// Raised only once the local player controller exists, for listeners waiting for any
		// monster to join this client.
		BaseMonster.MonsterJoinedClient.SafeInvoke(this, true);
	}

	static BaseMonster()
	{
		// Registers the handler for the burrow-exit RPC id, and registers this behaviour with the
		// network CRC check.
		kRpcRpcBurrowAbilityOnStartExitBurrow = -65894004;
		RegisterRpcDelegate(typeof(BaseMonster), kRpcRpcBurrowAbilityOnStartExitBurrow, new NetworkBehaviour.CmdDelegate(BaseMonster.InvokeRpcRpcBurrowAbilityOnStartExitBurrow));
		NetworkCRC.RegisterBehaviour("BaseMonster", 0);
	}

	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		// This class syncs no fields of its own, so only the base result decides whether anything
		// was written.
		bool flag = default(bool);
		return flag | base.OnSerialize(writer, forceAll);
	}

	private void UNetVersion()
	{
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		base.OnDeserialize(reader, initialState);
	}

	protected static void InvokeRpcRpcBurrowAbilityOnStartExitBurrow(NetworkBehaviour obj, NetworkReader reader)
	{
		// The handler runs only where a client is active; otherwise the call is logged and
		// dropped.
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogError("RPC RpcBurrowAbilityOnStartExitBurrow called on server.");
			return;
		}
		((BaseMonster)obj).RpcBurrowAbilityOnStartExitBurrow();
	}

	public void CallRpcBurrowAbilityOnStartExitBurrow()
	{
		if (!NetworkServer.active)
		{
			UnityEngine.Debug.LogError("RPC Function RpcBurrowAbilityOnStartExitBurrow called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		// Layout: a zero short, the RPC message type 2, the packed RPC id and this object's netId,
		// so receivers reach InvokeRpcRpcBurrowAbilityOnStartExitBurrow on the matching object.
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)BaseMonster.kRpcRpcBurrowAbilityOnStartExitBurrow);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		// Channel 4 matches the channel declared on the ClientRpc attribute.
		this.SendRPCInternal(networkWriter, 4, "RpcBurrowAbilityOnStartExitBurrow");
	}
}
