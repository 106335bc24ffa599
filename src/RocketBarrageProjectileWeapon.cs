/*
 * Fires a barrage of rockets, one per delay interval, stepping the aim angle through a cone
 * between shots. FireWeapon only sets up the angles and count and enables the component;
 * FixedUpdate then counts down the timer, spawns, aims and fires each rocket, and disables the
 * component after the last one. The server and the owning client both create rockets, but only the
 * server spawns them on the network. Start disables the component so FixedUpdate does nothing
 * until a barrage begins.
 */
using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
[Skip]
[JsonObject(MemberSerialization.OptIn)]
public class RocketBarrageProjectileWeapon : TimedProjectileWeapon
{
	public enum SpreadDirection
	{
		Right,
		Left
	}

	[SerializeField]
	[Tooltip("The shooting spread direction")]
	private SpreadDirection _spreadDirection;

	[SerializeField]
	[Tooltip("The delay amount between each rocket firing")]
	private float _delayBetweenRockets = 0.1f;

	[Tooltip("The amount of rockets to fire")]
	[SerializeField]
	private int _rocketAmountToFire = 5;

	[Tooltip("The firing angle cone")]
	[SerializeField]
	private float _firingCone = 30f;

	/// <summary>
	/// Counts down in FireRocket; 0 means the barrage is over.
	/// </summary>
	protected int _remainingProjectilesToFire;

	/// <summary>
	/// Seconds left before the next rocket; a value below zero lets one fire.
	/// </summary>
	protected float _timer;

	private float _currentAngle;

	private float _currentAngleOffset;

	/// <summary>
	/// Angle step between rockets: a 30 degree cone with 5 rockets gives 6 degrees.
	/// </summary>
	public float AngleOffset => Mathf.Abs(_firingCone / (float)RocketAmountToFire);

	protected int RocketAmountToFire => _rocketAmountToFire;

	protected float DelayBetweenRockets => _delayBetweenRockets;

	protected override void Start()
	{
		base.Start();
		base.enabled = false;
	}

	protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input)
	{
		// Runs only on the first execution, and on a client only when the owning unit is missing
		// or belongs to this player.
		if (!isFirstExecution || (!isServer && (null != OwningBaseUnit && !OwningBaseUnit.IsMine)))
		{
			return;
		}
		// Left with a 6 degree step starts at -3 and adds 6, so rockets aim at -3, 3, 9, 15, 21.
		if (_spreadDirection == SpreadDirection.Left)
		{
			_currentAngle = 0f - AngleOffset / 2f;
			_currentAngleOffset = AngleOffset;
		}
		// Right mirrors this: 3, -3, -9, -15, -21.
		if (_spreadDirection == SpreadDirection.Right)
		{
			_currentAngle = AngleOffset / 2f;
			_currentAngleOffset = 0f - AngleOffset;
		}
		_remainingProjectilesToFire = RocketAmountToFire;
		// A zero timer makes the first CanFire check go negative, so the first rocket fires on the
		// next fixed step.
		_timer = 0f;
		base.enabled = true;
	}

	protected void FixedUpdate()
	{
		if (CanFire())
		{
			// Null when there is no owning unit.
			NetworkConnection networkConnection = (!(null == OwningBaseUnit)) ? OwningBaseUnit.GetNetworkConnection() : null;
			// The prefab must be a RocketBarrageProjectile, or the cast fails.
			RocketBarrageProjectile projectilePrecondition = (RocketBarrageProjectile)Object.Instantiate(ProjectilePrefab, FirePosition, FireRotation);
			SetRocketForward(projectilePrecondition, _currentAngle);
			FireRocket(projectilePrecondition, networkConnection);
			// Checked after FireRocket has decremented the count, so the step that fires the last
			// rocket also disables the component.
			TryStopFiring();
			ResetTimer();
		}
	}

	protected void ResetTimer()
	{
		_timer = _delayBetweenRockets;
	}

	private bool CanFire()
	{
		// In FixedUpdate, Time.deltaTime is the fixed step length.
		_timer -= Time.deltaTime;
		if (_timer < 0f)
		{
			return true;
		}
		return false;
	}

	protected virtual void TryStopFiring()
	{
		if (_remainingProjectilesToFire <= 0)
		{
			base.enabled = false;
		}
	}

	protected void FireRocket(RocketBarrageProjectile projectile, NetworkConnection ownerNetworkConnection)
	{
		projectile.Fire(this, ownerNetworkConnection, OwningBaseUnit);
		TryPlaySound(AbilitySoundType.OneShot);
		if (isServer)
		{
			// Only the server sets up the connection data and network-spawns the rocket; a
			// client's copy stays local.
			projectile.GetComponent<NetworkConnectionDataControl>().Setup(true, ownerNetworkConnection);
			NetworkServer.Spawn(projectile.gameObject);
		}
		_remainingProjectilesToFire--;
	}

	protected virtual void SetRocketForward(RocketBarrageProjectile projectile, float currentAngle = 0f)
	{
		// Rotates the fire direction about the vertical axis by the current angle, then advances
		// the angle one step for the next rocket.
		Vector3 projectileOffset = Quaternion.Euler(new Vector3(0f, currentAngle, 0f)) * FireForwardDirection;
		projectile.SetRocketForward(projectileOffset);
		_currentAngle += _currentAngleOffset;
	}
}
