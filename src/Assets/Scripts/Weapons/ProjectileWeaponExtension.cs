/*
 * An ability with no activation behaviour of its own. It only exposes a projectile prefab and
 * multipliers for blast radius, fire speed and damage for other code to read.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking.V2.Player;
using Newtonsoft.Json;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    [UsedImplicitly]
    [JsonObject(MemberSerialization.OptIn)]
    public class ProjectileWeaponExtension : BaseAbility
    {
        [SerializeField]
        private BaseProjectile _projectilePrefab;
        [JsonProperty]
        [Tooltip("Blast radius of the projectile explosion")]
        [SerializeField]
        [Range(0.1f, 5f)]
        private float _blastRadiusMultiplier = 1f;
        [JsonProperty]
        [Range(0.1f, 5f)]
        [SerializeField]
        [Tooltip("The speed of the projectile")]
        private float _fireSpeedMultiplier = 1f;
        [JsonProperty]
        [Range(0.1f, 5f)]
        [SerializeField]
        [Tooltip("The speed of the projectile")]
        private float _damageMultiplier = 1f;

        public BaseProjectile ProjectilePrefab
        {
            get { return _projectilePrefab; }
        }
        public float BlastRadiusMultiplier
        {
            get { return _blastRadiusMultiplier; }
        }
        public float FireSpeedMultiplier
        {
            get { return _fireSpeedMultiplier; }
        }
        public float DamageMultiplier
        {
            get { return _damageMultiplier; }
        }

        /// <summary>
        /// Both activation overrides are empty, so activating this ability does nothing by itself.
        /// </summary>
        protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input = null)
        {
        }

        protected override void ActivateClientEffects(PlayerInputCommandInput input = null)
        {
        }
    }
}
