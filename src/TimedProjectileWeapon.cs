/*
 * Base for weapons whose projectiles have a lifetime and a distance limit; TimedProjectile reads
 * both when fired and treats a value of 0 or less as no limit. Both values are included in opt-in
 * JSON.
 */
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;
[Skip, JsonObject(MemberSerialization.OptIn)]
public abstract class TimedProjectileWeapon : BaseProjectileWeapon
{
	[Range(0.1f, 10f)]
	[JsonProperty]
	[SerializeField]
	[Tooltip("The maximum amount of time the projectile has to live before it is forcibly destroyed")]
	private float _maximumProjectileLifetime = 5f;

	/// <summary>
	/// The field starts at 0, which TimedProjectile treats as no distance limit.
	/// </summary>
	[SerializeField]
	[Tooltip("The maximum amount of time the projectile has to live before it is forcibly destroyed")]
	[JsonProperty]
	[Range(1f, 100f)]
	private float _maximumProjectileDistance;

	public float MaximumProjectileLifetime => _maximumProjectileLifetime;

	public float MaximumProjectileDistance => _maximumProjectileDistance;
}
