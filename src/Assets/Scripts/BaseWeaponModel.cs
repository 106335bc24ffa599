using System.Collections;
using Assets.Scripts.Abilities;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts
{
    public class BaseWeaponModel : BaseAbilityModel
    {
        #region Editor Properties

        /// <summary>
        /// The warmup (triggered before activation delay and receive activation delay for duration) particle system components
        /// </summary>
        [Header("Warmup Particle Systems")]
        [Tooltip("The warmup (triggered before activation delay and receive activation delay for duration) particle system components")]
        [SerializeField]
        private ParticleSystem[] _warmupParticleSystems;

        /// <summary>
        /// Indicates how many particles to emit when activating the warmup. 0 indicates the particle system should be played instead of emitting
        /// </summary>
        [Tooltip("Indicates how many particles to emit when activating the warmup. 0 indicates the particle system should be played instead of emitting")]
        [SerializeField]
        private int[] _emitAmountWarmupParticleSystems;

        /// <summary>
        /// The post warmup (triggered after activation delay) particle systems
        /// </summary>
        [Header("Post-Warmup Particle System")]
        [Tooltip("The post warmup (triggered after activation delay) particle systems")]
        [SerializeField]
        private ParticleSystem[] _postWarmupParticleSystems;

        /// <summary>
        /// The muzzle flare particle system components
        /// </summary>
        [Header("Muzzle Flare Particle Systems")]
        [Tooltip("The muzzle flare particle system components")]
        [SerializeField]
        private ParticleSystem[] _muzzleFlareParticleSystems;

        /// <summary>
        /// Indicates how many particles to emit when activating the muzzle effect. 0 indicates the particle system should be played instead of emitting
        /// </summary>
        [Tooltip("Indicates how many particles to emit when activating the muzzle effect. 0 indicates the particle system should be played instead of emitting")]
        [SerializeField]
        private int[] _emitAmountMuzzleParticleSystems;

        /// <summary>
        /// The post activation particle system components
        /// </summary>
        [Header("Post Activation Particle Systems")]
        [Tooltip("The post activation particle system components")]
        [SerializeField]
        private ParticleSystem[] _postActivationParticleSystems;

        /// <summary>
        /// Indicates how many particles to emit when activating the post activation effect. 0 indicates the particle system should be played instead of emitting
        /// </summary>
        [Tooltip("Indicates how many particles to emit when activating the post activation effect. 0 indicates the particle system should be played instead of emitting")]
        [SerializeField]
        private int[] _emitAmountPostActivationParticleSystems;

        /// <summary>
        /// The model's activation animation controller - will be triggered with Play trigger on activation
        /// </summary>
        [Header("Animations")]
        [Tooltip("The model's activation animation controller - will be triggered with Play trigger on activation")]
        [SerializeField]
        private Animator _activationAnimator;

        [Header("Firing Point")]
        [SerializeField]
        private Transform _firingPoint;
        #endregion

        #region Public methods

        /// <summary>
        /// Warmup effects start at once; post-warmup effects are delayed so they end together with
        /// the warmup.
        /// </summary>
        public void ActivateWarmupParticleSystems(float warmupDuration)
        {
            ActivateParticleSystems(_warmupParticleSystems, _emitAmountWarmupParticleSystems, warmupDuration, 0f);

            for (var i = 0; i < _postWarmupParticleSystems.Length; i++)
            {
                var particleSystem = _postWarmupParticleSystems[i];
                // A 2 second warmup with a 0.5 second system gives a 1.5 second delay; a system
                // longer than the warmup gives a negative delay.
                ActivateParticleSystem(particleSystem, 0, 0f, warmupDuration - particleSystem.main.duration);
            }
        }

        public void ActivateMuzzleParticleSystems(float delay = 0f)
        {
            // A non-zero delay runs the same activation from a coroutine after waiting.
            if (!delay.Equals(0f))
            {
                StartCoroutine(InternalMuzzleParticleSystem(delay));
            }
            else
            {
                ActivateParticleSystems(_muzzleFlareParticleSystems, _emitAmountMuzzleParticleSystems);

                if (_activationAnimator != null)
                {
                    _activationAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Play);
                }
            }
        }

        private IEnumerator InternalMuzzleParticleSystem(float delay)
        {
            yield return new WaitForSeconds(delay);
            // Called with no delay, so this second call activates at once.
            ActivateMuzzleParticleSystems();
        }

        public void ActivatePostActivationParticleSystems()
        {
            ActivateParticleSystems(_postActivationParticleSystems, _emitAmountPostActivationParticleSystems);
        }

        #endregion

        public Transform FiringPoint { get { return _firingPoint; } }
    }
}
