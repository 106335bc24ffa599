/*
 * Fades a smoke cloud's particle emission from _maxSmokeParticleRate down to zero over
 * _smokeCloudDuration seconds. Awake and Play both restart the timer, clear the follow target and
 * re-enable the component, and Update then sets the emission rate each frame through a linear
 * interpolation.
 */
using UnityEngine;

namespace Assets.Scripts.FX
{
    public class SmokeCloudEffect : BaseEffect
    {
        #region Inspector fields

        [Tooltip("Time takes to smoke cloud spread away")]
        [SerializeField, Range(1f, 15f)] private float _smokeCloudDuration;

        [Tooltip("Smoke cloud partucle system")]
        [SerializeField] private ParticleSystem _smokeCloudParticleSystem;

        [Tooltip("Fallout curve of the cloud effect")]
        [SerializeField] private AnimationCurve _falloutCurve;

        [Tooltip("Maximum cloud particles amount to emit initially")]
        [SerializeField] private float _maxSmokeParticleRate;

        #endregion

        #region Members

        private float _initialTime;

        #endregion

        #region Unity methods

        protected override void Awake()
        {
            base.Awake();

            // The timer is restarted after the base setup so the fade counts from this moment.
            ResetEffectState();
        }

        public override void Play()
        {
            base.Play();

            // Pooled replays restart the fade from full emission.
            ResetEffectState();
        }

        private void ResetEffectState()
        {
            _initialTime = Time.time;

            // The cloud is left in place instead of following a transform.
            _followTransform = null;
            _shouldFollowTransform = false;

            // Re-enabling the component ensures Update runs again for this play.
            enabled = true;
        }

        protected void Update()
        {
            float currentTime = Time.time;
            // For example, with a 5 second duration and 2.5 seconds elapsed, percentage is 0.5 and
            // the rate is half of the maximum.
            float percentage = (currentTime - _initialTime) / _smokeCloudDuration;

            if (percentage > 1f)
            {
                // Once the fade is over, the rate is left at the last value set, which is close to
                // zero.
                return;
            }

            float newSmokeParticleRate = Mathf.Lerp(_maxSmokeParticleRate, 0f, percentage);

            var emissionModule = _smokeCloudParticleSystem.emission;
            emissionModule.rateOverTime = newSmokeParticleRate;
        }

        #endregion
    }
}
