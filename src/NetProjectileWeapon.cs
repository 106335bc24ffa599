/*
 * A timed projectile weapon that only adds a slow fraction from 0 to 1 and a slow duration from 0
 * to 5 seconds. Both are exposed read-only for the code that applies the slow.
 */
using Newtonsoft.Json;
using UnityEngine;
using JetBrains.Annotations;
using Beebyte.Obfuscator;

[Skip]
[UsedImplicitly]
[JsonObject(MemberSerialization.OptIn)]
public class NetProjectileWeapon : TimedProjectileWeapon
{
	[SerializeField]
	[Tooltip("The relative amount the hit unit should be slowed by")]
	[Range(0f, 1f)]
	private float _slowAmount = 0.5f;

	[SerializeField]
	[Tooltip("The amount of time the hit unit should be slowed by")]
	[Range(0f, 5f)]
	private float _slowTime = 2f;

	public float SlowAmount { get { return _slowAmount; } }
	public float SlowTime { get { return _slowTime; } }
}
