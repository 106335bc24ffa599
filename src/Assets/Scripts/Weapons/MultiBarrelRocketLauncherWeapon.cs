/*
 * Fires a fan of rockets. It calls the base spawn once per rocket while stepping an angle that the
 * overridden FireRotation adds as yaw.
 */
using Newtonsoft.Json;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
    [UsedImplicitly]
    [JsonObject(MemberSerialization.OptIn)]
    public class MultiBarrelRocketLauncherWeapon : RocketProjectileWeapon
    {
        private float _currentDegree;

        [Range(1f, 10f)]
        [Tooltip("The amount of missiles to be launched at firing")]
        [SerializeField]
        [JsonProperty]
        private float _rocketAmount = 3f;
        [Range(15f, 90f)]
        [Tooltip("The degrees in front of firing point that we spread the projectiles")]
        [SerializeField]
        [JsonProperty]
        private int _rocketLaunchDegree = 90;

        protected override Quaternion FireRotation
        {
            get { return base.FireRotation * Quaternion.Euler(new Vector3(0, _currentDegree, 0)); }
        }

        protected override void InstansiateProjectile(NetworkConnection ownerNetworkConnection)
        {
            // Example: with 90 degrees and 3 rockets it starts at -45 with a step of 45, giving
            // -45, 0 and 45.
            _currentDegree = -_rocketLaunchDegree * 0.5f;
            float degreeStep = _rocketLaunchDegree / (_rocketAmount - 1);
            // The float amount is compared directly, so an amount such as 2.5 spawns 3 rockets.
            for (int i = 0; i < _rocketAmount; i++)
            {
                base.InstansiateProjectile(ownerNetworkConnection);
                _currentDegree += degreeStep;
            }
        }
    }
}
