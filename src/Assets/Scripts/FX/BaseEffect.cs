using System;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using MideRel.Extensions;
using UnityEngine;

namespace Assets.Scripts.FX
{
    /// <summary>
    /// MonoBehavior base class for all effects in the game
    /// </summary>
    public class BaseEffect : PoolableMonoBehaviour<BaseEffect>
    {

        #region Editor Fields

        /// <summary>
        /// The duration after which the effect is recycled
        /// </summary>
        [Range(0, 60)]
        [Tooltip("The duration after which the effect is recycled (if Auto Recycle is checked). This is added to delay")]
        [SerializeField]
        private float _maxDuration;

        /// <summary>
        /// How long to delay the playing of this effect
        /// </summary>
        [Range(0, 30)]
        [Tooltip("How long to delay the showing and playing of this effect")]
        [SerializeField]
        private float _delay;


        [Tooltip("If this effect has an animator, should we try to activate a 'Play' trigger when the effect is played")]
        [SerializeField]
        private bool _shouldAutoTriggerAnimator = true;

        /// <summary>
        /// Should this one automatically recycled
        /// </summary>
        [Tooltip("Should this effect be recycled after delay + max duration has passed")]
        [SerializeField]
        private bool _autoRecycle = true;

        [Tooltip("Is the effect an area effect, which should have size adjustment for local/remote units")]
        [SerializeField]
        private bool _isAreaEffect;

        /// <summary>
        /// Particle systems which should have their lifetime adjusted directly by us
        /// </summary>
        [Tooltip("Particle systems that should have their particle lifetime adjusted dynamically")]
        [SerializeField]
        private ParticleSystem[] _dynamicLifetimeParticleSystems;

        [Tooltip("Should we find and activate all the particle systems nested under the effect or just play the first one")]
        [SerializeField]
        private bool _shouldFindAllParticleSystems;

        /// <summary>
        /// Pavement transforms' positions
        /// </summary>
        [SerializeField]
        [Tooltip("Transforms that should have their y position set to pavement layer height")]
        private Transform[] _pavementTransforms;

        [Tooltip("Clip to play on effect play")]
        [SerializeField]
        private AudioClip _effectClip;

        #endregion

        #region Public Fields

        [HideInInspector]
        public float ParticleLifetime;

        #endregion

        #region Private Fields

        /// <summary>
        /// Used when delaying the effect
        /// </summary>
        private float _currentDelay;
        private ParticleSystem[] _nestedParticleSystems;

        /// <summary>
        /// Keeps a reference of the animator in the hierarchy to trigger it
        /// </summary>
        protected Animator _animator;
        protected Transform _followTransform;
        protected bool _shouldFollowTransform;

        private Data.CameraShakeData _cameraShakeData;

        #endregion

        /// <summary>
        /// Might the effect have been scaled to fit an area, or is it a constant-ish effect
        /// </summary>
        public bool IsAreaEffect
        {
            get { return _isAreaEffect; }
        }

        /// <summary>
        /// Monobehavior awake
        /// </summary>
        protected virtual void Awake()
        {
            if (_shouldFindAllParticleSystems)
            {
                _nestedParticleSystems = GetComponentsInChildren<ParticleSystem>();
            }
            else
            {
                var nestedParticleSystem = GetComponentInChildren<ParticleSystem>();
                if (nestedParticleSystem != null)
                {
                    _nestedParticleSystems = new ParticleSystem[] { nestedParticleSystem };
                }
            }

            _animator = GetComponentInChildren<Animator>();
            _cameraShakeData = GetComponent<Data.CameraShakeData>();

            // When only the first system is played, every child system is still scanned to find
            // the duration.
            var particleSystemsTmp = _shouldFindAllParticleSystems ? _nestedParticleSystems : GetComponentsInChildren<ParticleSystem>();

            // if we didn't specify a max duration, use the nested particle systems to find a suitable one
            if (_maxDuration.Equals(0f))
            {
                foreach (var particleSystem in particleSystemsTmp)
                {
                    if (_maxDuration < particleSystem.main.startLifetime.constantMax 
                        || _maxDuration < particleSystem.main.duration)
                    {
                        _maxDuration = Mathf.Max(particleSystem.main.startLifetime.constantMax, particleSystem.main.duration);
                    }
                }
            }

            // Pavement transforms are placed once, at Awake, at the buildings layer height.
            var buildingLayerHeight = LayerPositionUtil.GetYPosition(LayerType.Buildings);
            foreach (var pavementTransform in _pavementTransforms)
            {
                pavementTransform.SetPositionY(buildingLayerHeight);
            }

            // ResetObject deactivates the object, so a pooled effect starts hidden.
            ResetObject();
        }

        /// <summary>
        /// Plays the effect
        /// </summary>
        public virtual void Play()
        {
            // Unity's destroyed-object check stops a delayed Invoke from running on an effect that
            // has been destroyed.
            if (!this || !gameObject)
            {
                return;
            }

            // delay the play
            if (_currentDelay > 0)
            {
                // Play calls itself again after the delay; the delay is cleared first so the
                // second call goes straight through.
                Invoke("Play", _currentDelay);
                _currentDelay = 0;
                return;
            }

            gameObject.SetActive(true);

            for (int i = 0; i < _dynamicLifetimeParticleSystems.Length; i++)
            {
                _dynamicLifetimeParticleSystems[i].Emit(new ParticleSystem.EmitParams
                {
                    startLifetime = ParticleLifetime
                }, 1);
                
            }

            // play all the nested particle systems
            if (_nestedParticleSystems != null && _nestedParticleSystems.Length > 0)
            {
                foreach (var particleSystem in _nestedParticleSystems)
                {
                    if (particleSystem != null)
                    {
                        // The flag includes children only when one root system is played, so
                        // nested systems do not play twice when all of them are listed.
                        particleSystem.Play(!_shouldFindAllParticleSystems);
                    }
                }
            }

            if (_animator != null && _shouldAutoTriggerAnimator)
            {
                _animator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Play]);
            }

            if (_autoRecycle)
            {
                // The recycle timer is added again to the delay, even on the already-delayed call.
                Invoke("RecycleEffect", _delay + _maxDuration);
            }

            if (_cameraShakeData != null)
            {
                _cameraShakeData.Shake();
            }

            if (_effectClip != null)
            {
                SoundManager.instance.PlayClipAtPoint(_effectClip, transform.position, SoundManager.instance.FireSoundMultiplier, 1f);
            }
        }


        /// <summary>
        /// Follows a transform
        /// </summary>
        private void LateUpdate()
        {
            // we don't have to follow
            if (!_shouldFollowTransform)
            {
                return;
            }

            // someone just forgot to call Stop on us
            if (_followTransform == null)
            {
                // The follow target was destroyed, so following stops until it is set again.
                enabled = false;
                return;
            }

            transform.position = _followTransform.position;
        }

        /// <summary>
        /// Sets a transform which this effect should follow in update
        /// </summary>
        public void SetFollowTransform(Transform followTransform)
        {
            _followTransform = followTransform;

            if (followTransform != null)
            {
                _shouldFollowTransform = true;
                enabled = true;
            }
            
        }

        /// <summary>
        /// Fires an effect recycle event
        /// </summary>
        public virtual void RecycleEffect()
        {
            Recycle();
        }


        /// <summary>
        /// Set this back to the state set by the editor
        /// </summary>
        protected override void ResetObject()
        {
            enabled = false;
            _followTransform = null;
            // The follow flag stays true after a reset; following is gated by enabled and by the
            // null check instead.
            _shouldFollowTransform = true;

            if (_ownerPool != null && _ownerPool.Container != null)
            {
                transform.SetParent(_ownerPool.Container.transform);
            }

            // The delay is restored on every reset, so each reuse from the pool waits again before
            // it plays.
            _currentDelay = _delay;

            if (_animator != null && _animator.isInitialized)
            {
                _animator.TryResetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Play]);
            }

            if (_nestedParticleSystems != null && _nestedParticleSystems.Length > 0)
            {
                foreach (var particleSystem in _nestedParticleSystems)
                {
                    if (particleSystem != null)
                    {
                        particleSystem.Stop(!_shouldFindAllParticleSystems);
                    }
                }
            }

            gameObject.SetActive(false);
        }
    }
}
