/*
 * Plays a particle burst on a unit's UI whenever the unit is healed, and moves the UI element to
 * the unit's health bar every frame. When a unit is set, the component subscribes to the unit's
 * heal and destroy events and records the health bar's transform. It unsubscribes before
 * subscribing, so setting the same unit again does not add duplicate handlers. Clearing the unit
 * drops that transform and removes both handlers. The particle system is created lazily from the
 * prefab on the first heal. A heal that arrives while a burst is running is ignored, and
 * destroying the unit stops the particles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.FX {
    public class HealthRegenerationEffect : BaseUnitUiEffect {
        [Tooltip("Effect's prefab for dynamic instantiation"), SerializeField]
        GameObject _effectPrefab;

        // Components
        private RectTransform _selfRectTransform;
        private Transform _targetHealthBarTransform;

        private ParticleSystem _effectParticleSystem;

        private bool _effectIsPlaying;

        private void Awake() {
            _selfRectTransform = GetComponent<RectTransform>();
        }

        private void Update() {
            if (_targetHealthBarTransform != null) {
                FollowTargetHealthBar();
            }
        }

        /// <summary>
        /// Returns the cached system if there is one. Otherwise it instantiates the prefab under
        /// this RectTransform, keeping the prefab's local placement, and caches that instance's
        /// ParticleSystem. It returns null when no prefab is assigned.
        /// </summary>
        private ParticleSystem GetEffectParticleSystem() {
            if (_effectParticleSystem != null) {
                return _effectParticleSystem;
            }
            if (_effectPrefab != null) {
                var effectInstance = Instantiate(_effectPrefab, _selfRectTransform, false);
                _effectParticleSystem = effectInstance == null ? null : effectInstance.GetComponent<ParticleSystem>();
                return _effectParticleSystem;
            }
            return null;
        }

        private void FollowTargetHealthBar() {
            var position = _targetHealthBarTransform.position;
            // The health bar's world x and y are written directly as the anchored position, and z
            // is discarded.
            _selfRectTransform.anchoredPosition = new Vector2(position.x, position.y);
        }

        protected override void OnUnitSet() {
            TargetUnit.Damageable.Healed -= OnUnitHealed;
            TargetUnit.Damageable.Healed += OnUnitHealed;
            TargetUnit.Destroyed -= OnUnitDestroyed;
            TargetUnit.Destroyed += OnUnitDestroyed;
            PositionEffect(TargetUnit.UnitCanvas.HealthBar);
        }

        protected override void BeforeUnitClear() {
            _targetHealthBarTransform = null;
            TargetUnit.Destroyed -= OnUnitDestroyed;
            TargetUnit.Damageable.Healed -= OnUnitHealed;
        }

        private void OnUnitDestroyed(float timePlayed) {
            StopEffect();
        }

        private void OnUnitHealed() {
            if (_effectIsPlaying) {
                return;
            }
            PlayEffect();
        }

        /// <summary>
        /// Only a system that has already been created can be stopped; before the first heal there
        /// is nothing to stop.
        /// </summary>
        private void StopEffect() {
            if (_effectParticleSystem == null) {
                return;
            }
            _effectParticleSystem.Stop(true);
        }

        private void PlayEffect() {
            var particles = GetEffectParticleSystem();
            if (particles == null) {
                Debug.LogError("Can't play health regeneration effect.");
                return;
            }
            // One burst lasts the particle system's main duration. For example, a 2 second
            // duration keeps _effectIsPlaying true for 2 seconds, and any heals during that time
            // are ignored.
            float stopAfter = particles.main.duration;
            StartCoroutine(PlayEffectAndStop(particles, stopAfter));
        }

        IEnumerator PlayEffectAndStop(ParticleSystem particles, float stopAfter) {
            _effectIsPlaying = true;
            particles.Play(true);
            yield return new WaitForSeconds(stopAfter);
            particles.Stop(true);
            _effectIsPlaying = false;
        }

        private void PositionEffect(BaseHealthBar healthBar) {
            _targetHealthBarTransform = healthBar.gameObject.GetComponent<Transform>();
        }
    }
}
