/*
 * Provides the shared visuals for the crawl and roll ball abilities. It drives the ball enter and
 * exit triggers on the owning monster's Animator. It starts a spinning particle system when the
 * animator reports a named state entry, and it points the collision plane of selected particle
 * systems at the ground. Initialize must run with a non-null animator before the enter and exit
 * methods, which use the stored animator. Subclasses set the ball variant flag before calling the
 * base enter.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.AnimatorScripts;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using UnityEngine;

namespace Assets.Scripts.AbilityModels
{
    /// <summary>
    /// Responsible for visual effects and events of CrawlBall and RollingBall abilityes
    /// </summary>
    public class BaseCrawlerBallAbilityModel : BaseAbilityModel
    {
        [Tooltip("List of particle systems that require collision plane")]
        [SerializeField]
        private ParticleSystem[] _particleSystemsRequireClippingPlane;

        [SerializeField]
        [Tooltip("Particle system plays when crawler in spining state")]
        private ParticleSystem _spiningParticleSystem;

        [Tooltip("Spining particle system plays when animatior sends event with this name")]
        [SerializeField]
        private string _spiningStateEnteredEventName;

        private Animator _ownerMonsterAnimator;

        protected Animator OwnerMonsterAnimator
        {
            get { return _ownerMonsterAnimator; }
        }

        /// <summary>
        /// Sets up the animator and listens to its state enter events
        /// </summary>
        public virtual void Initialize(Animator ownedMonsterAnimator)
        {
            if (ownedMonsterAnimator == null)
            {
                // A null animator leaves the stored one unchanged and subscribes to nothing.
                return;
            }

            _ownerMonsterAnimator = ownedMonsterAnimator;

            OnEnterStateMachineBehaviour[] onEnterDestroyStateMachineBehaviours = _ownerMonsterAnimator.GetBehaviours<OnEnterStateMachineBehaviour>();

            if (onEnterDestroyStateMachineBehaviours.IsNullOrEmpty() == false)
            {
                foreach (OnEnterStateMachineBehaviour onEnterDestroyStateMachineBehaviour in onEnterDestroyStateMachineBehaviours)
                {
                    // Each OnEnterStateMachineBehaviour on the animator reports into OnStateEnter,
                    // which filters by event name.
                    onEnterDestroyStateMachineBehaviour.OnStateEnterAction += OnStateEnter;
                }
            }
        }

        private void OnStateEnter(string eventName)
        {
            if (eventName != _spiningStateEnteredEventName)
            {
                return;
            }

            PlaySpiningParticleSystems();
        }

        /// <summary>
        /// Plays ball enter animation
        /// </summary>
        public virtual void PlayBallEnter()
        {
            _ownerMonsterAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.BallEnter);
        }

        /// <summary>
        /// Plays ball exit animation
        /// </summary>
        public virtual void PlayBallExit()
        {
            _ownerMonsterAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.BallExit);
        }

        public virtual void PlaySpiningParticleSystems()
        {
            // Passing true also plays the child particle systems.
            _spiningParticleSystem.Play(true);
        }

        public virtual void StopSpinningParticleSystems()
        {
            // Passing true also stops the child particle systems.
            _spiningParticleSystem.Stop(true);
        }

        /// <summary>
        /// sets ground clipping plane for ball particle systems which require it
        /// </summary>
        public virtual void SetGroundClippingPlane(Transform clippingPlaneTransform)
        {
            for (int i = 0; i < _particleSystemsRequireClippingPlane.Length; i++)
            {
                ParticleSystem particleSystem = _particleSystemsRequireClippingPlane[i];
                // Plane slot 0 of each system's collision module follows the given transform, so
                // the particles collide with the ground it represents.
                particleSystem.collision.SetPlane(0, clippingPlaneTransform);
            }
        }
    }
}
