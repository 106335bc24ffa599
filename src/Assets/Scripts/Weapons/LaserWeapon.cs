/*
 * Turns the hitscan weapon's per-shot effects into a continuous beam. FireFx shows the beam and
 * starts the loop sound, and while the beam is shown each client tick stretches it to the first
 * obstacle within firing range. NoActivation and StopLogic hide it and play the loop end sound.
 */
namespace Assets.Scripts.Weapons
{
    using Beebyte.Obfuscator;
    using Newtonsoft.Json;
    using Types;
    using UnityEngine;

    /// <summary>
    /// Laser weapon brings a beam effect on top of the hitscan weapon.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Skip]
    public class LaserWeapon : HitscanWeapon
    {

        #region Private member data

        private const float LASER_LENGTH_SCALE_FACTOR = 10;
        [Tooltip("The laser beam")]
        [SerializeField]
        private GameObject _laserBeam;

        #endregion

        #region Protected Methods
        protected override bool ShouldLagCompensate { get { return true; } }

        public override void NoActivation(bool isFirstExecution)
        {
            base.NoActivation(isFirstExecution);

            TryShutLaserBeam();
        }

        public override void StopLogic(bool isFirstExecution)
        {
            base.StopLogic(isFirstExecution);

            TryShutLaserBeam();
        }

        /// <summary>
        /// Replaces the base trails and ricochets entirely and ignores the hit position, because
        /// the beam length comes from its own raycast.
        /// </summary>
        protected override void FireFx(Vector3 position, Damageable hitDamageable, Vector3 hitFaceNormal)
        {
            TryActivateLaserBeam();
            TryPlaySound(AbilitySoundType.StartLoop,0);
        }

        protected override void InternalTick(bool isFirstExecution)
        {
            base.InternalTick(isFirstExecution);

            if (!isClient)
            {
                return;
            }

            UpdateLaserEndPointFX();
        }

        private void TryActivateLaserBeam()
        {
            if (_laserBeam.activeSelf) return;

            // The component is enabled only while the beam is shown; TryShutLaserBeam disables it
            // again.
            enabled=true; //We need to tick this script to make sure the laser works

            _laserBeam.SetActive(true);
        }

        private void TryShutLaserBeam()
        {
            // The activeSelf guard means the end sound plays once per beam, not on every stop or
            // idle call.
            if (!_laserBeam.activeSelf) return;
            
            _laserBeam.SetActive(false);

            enabled = false;
            TryPlaySound(AbilitySoundType.EndLoop,0);
        }

        private void UpdateLaserEndPointFX()
        {
            if ( !_laserBeam.activeSelf) return;

            RaycastHit hit;
            float laserLength = FiringRange;
            // Beam length is the distance to the first bullet-collision hit along the weapon's
            // forward axis, or the full firing range on a miss.
            if (Physics.Raycast(FiringPoint.position, transform.forward, out hit, FiringRange, Masks.BulletCollisions))
            {
                laserLength = Vector3.Distance(FiringPoint.position, hit.point);
            }

            _laserBeam.transform.localScale = new Vector3(
                _laserBeam.transform.localScale.x,
                _laserBeam.transform.localScale.y,
                laserLength / LASER_LENGTH_SCALE_FACTOR);
        }
        #endregion

    }
}
