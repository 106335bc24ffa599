/*
 * Timed projectile that shows a trail particle system only after a warm-up time has passed since
 * its first movement step. MoveProjectile tracks elapsed time as a fraction of the warm-up, turns
 * the trail on when that fraction reaches 1, then moves as the base class does. On client visual
 * finalization the trail is detached and destroyed after a delay, so it can fade out after the
 * projectile is gone.
 */
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    public class TrailTimedProjectile : TimedProjectile
    {
        [SerializeField]
        [Tooltip("The particle system displaying the projectile's trail")]
        private ParticleSystem _trailParticleSystem;

        [Tooltip("The duration to wait after the projectile is destroyed, before destroying the trail")]
        [SerializeField]
        private float _trailDestroyDelay = 1f;

        [Range(0.2f, 2f)]
        [Tooltip("Projectile's warmup time.")]
        [SerializeField]
        protected float _warmupTime = 1f;

        /// <summary>
        /// Elapsed time divided by _warmupTime; 1 means warm-up is complete.
        /// </summary>
        protected float _timeFactor;

        protected float _lastTimeFactor;

        /// <summary>
        /// Negative until the first MoveProjectile call stores Time.time here.
        /// </summary>
        protected float _fireTime = -1f;

        protected override void MoveProjectile()
        {
            if (_fireTime < 0f)
            {
                _fireTime = Time.time;
            }
            // With a warm-up of 0.5 s, 0.25 s after the first step the factor is 0.5.
            _timeFactor = (Time.time - _fireTime) / _warmupTime;
            ShowProjectileTrail(_timeFactor, _lastTimeFactor);
            base.MoveProjectile();
            // Saved after moving, so the next frame can tell whether the factor has crossed 1.
            _lastTimeFactor = _timeFactor;
        }

        private void ShowProjectileTrail(float currentTimeFactor, float previousTimeFactor)
        {
            // Fires on the step where the factor reaches 1, such as 0.98 then 1.02; later steps
            // have a previous value above 1 and skip.
            if (!(_trailParticleSystem == null) && (currentTimeFactor >= 1f && previousTimeFactor <= 1f))
            {
                _trailParticleSystem.gameObject.SetActive(value: true);
                _trailParticleSystem.Play(withChildren: true);
            }
        }

        protected override void ClientVisualFinalization()
        {
            base.ClientVisualFinalization();
            if (!(_trailParticleSystem == null))
            {
                // The destroy is scheduled before detaching; detaching keeps the trail from being
                // destroyed along with the projectile, so it lives on for the delay.
                Destroy(_trailParticleSystem.gameObject, _trailDestroyDelay);
                _trailParticleSystem.transform.parent = null;
            }
        }
    }
}
