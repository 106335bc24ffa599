/*
 * A weapon that exposes its laser settings and crosshair, and on firing spawns an orbital laser
 * instance on the server. The instance reads follow speed, duration, radius and damage interval
 * from this weapon through the getters, both when bound and while running.
 */
using System;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Abilities
{
    [JsonObject(MemberSerialization.OptIn)]
    [Skip]
    public class OrbitalLaserWeapon : BaseWeapon, IArtilleryWeapon
    {
        [SerializeField]
        private ArtilleryCrosshair _artilleryCrosshair;

        [SerializeField]
        private OrbitalLaserInstance _orbitalLaserInstancePrefab;

        [JsonProperty, SerializeField, Tooltip("Interval to inflict damage with laser (Logically on server and visually on client)")]
        private float _damageInterval = .1f;

        [SerializeField, Tooltip("How fast does the orbital laser follow the crosshair"), Range(1f, 20f), JsonProperty]
        private float _followSpeed = 2;

        [Range(1f, 20f), JsonProperty, SerializeField, Tooltip("How long does the laser last")]
        private float _laserDuration = 5f;

        [SerializeField, Tooltip("The radius of the laser which causes damage"), JsonProperty, Range(1f, 10f)]
        private float _laserRadius = 2f;

        public float FollowSpeed
        {

            get { return _followSpeed; }
        }

        public float LaserRadius
        {
            get { return _laserRadius; }
        }

        public float LaserDuration
        {
            get { return _laserDuration; }
        }

        public float DamageInterval
        {

            get { return _damageInterval; }
        }

        public ArtilleryCrosshair ArtilleryCrosshair
        { get { return _artilleryCrosshair; } }

        /// <summary>
        /// Runs only on the server and only when isFirstExecution is true, so other executions of
        /// the same command spawn nothing. Bind runs before Spawn so the instance's synced position
        /// and speed are already set when it is sent to clients.
        /// </summary>
        protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input)
        {
            if (!isServer || !isFirstExecution) return;
            OrbitalLaserInstance instance = Instantiate(_orbitalLaserInstancePrefab);
            instance.Bind(this);
            NetworkServer.Spawn(instance.gameObject);
        }
    }
}
