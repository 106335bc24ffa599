/*
 * Abstract ability base holding a serialized dynamic damage amount and exposing the computed
 * damage value to callers.
 */
using Assets.Scripts.Abilities.Buffs;
using Assets.Scripts.Data;
using Assets.Scripts.Networking.V2;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class BaseDamageAbility : BaseAbility
    {
        [Tooltip("Dynamic damage amount the ability causes")]
        [SerializeField]
        [JsonProperty]
        private DynamicDamageAmount _dynamicDamageAmount;

        public DynamicDamageAmount DynamicDamageAmount => _dynamicDamageAmount;

        /// <summary>
        /// Reads CalculatedDamage on every access; since the property is virtual, subclasses can
        /// replace or scale it.
        /// </summary>
        public virtual float Damage => _dynamicDamageAmount.CalculatedDamage;
    }
}
