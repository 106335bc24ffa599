/*
 * Gives monster abilities a serialized DynamicDamageAmount; Damage returns its CalculatedDamage on
 * every read, with no caching here.
 */
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using Assets.Scripts.Data;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	[Skip]
	[JsonObject(MemberSerialization.OptIn)]
	public abstract class BaseMonsterDamageAbility : BaseMonsterAbility
	{
		[JsonProperty]
		[SerializeField]
		[Tooltip("Dynamic damage amount the ability causes")]
		private DynamicDamageAmount _dynamicDamageAmount;

		public float Damage => _dynamicDamageAmount.CalculatedDamage;
	}
}
