/*
 * Shows a defense point on the minimap and flashes its images toward a damage color while the
 * point takes damage. Setup stores the point, caches each child Image's starting color, subscribes
 * to the point's Destroyed event and its Damageable's Died and Damaged events, then places the
 * indicator and fades it in. Damage starts a Flicker coroutine only when none is running. Death
 * fades out with Cleanup passed as the callback, while destruction runs Cleanup at once; Cleanup
 * unsubscribes, drops the point, raises OnDestroyed and destroys the object.
 */
using System;
using System.Collections;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.MiniMap
{
    public class MiniMapDefensePointIndicator : MiniMapBaseIndicator
    {
        [SerializeField]
        [Tooltip("The target color we should animate the defense point to when its being damaged")]
        private Color _damagedColor;
        [Range(0, 1)]
        [SerializeField]
        [Tooltip("Defense point flicker animation duration")]
        private float _flickerAnimationDuration = 0.36f;

        private DefensePoint _defensePoint;
        /// <summary>
        /// Non-null while a flicker runs; this blocks a second flicker until the first finishes or
        /// Show resets it.
        /// </summary>
        private Coroutine _flickerCoroutine;
        /// <summary>
        /// One color per entry of _images, at the same index, read in Setup; the second pass of
        /// Flicker tweens back to these.
        /// </summary>
        private Color[] _defaultColors;
        private Image[] _images;

        public void Setup(DefensePoint defensePoint, Vector2 miniMapSize, Rect activeSegmentRect)
        {
            _defensePoint = defensePoint;
            FollowTarget = defensePoint.transform;
            MiniMapSize = miniMapSize;
            ActiveSegmentRect = activeSegmentRect;
            // Setup must run before any damage event, since Flicker reads these arrays.
            _images = GetComponentsInChildren<Image>();
            _defaultColors = new Color[_images.Length];
            for (int i = 0; i < _images.Length; i++)
            {
                _defaultColors[i] = _images[i].color;
            }

            _defensePoint.Destroyed += OnDefensePointDestroyed;
            _defensePoint.Damageable.Died += OnDefensePointDied;
            _defensePoint.Damageable.Damaged += OnDefensePointDamaged;

            // Puts the indicator at the target's current position before it fades in.
            PositionIndicator(ConvertWorldPositionToMiniMapPosition(FollowTarget.position));
            Show();
        }

        private void OnDefensePointDestroyed()
        {
            Cleanup();
        }

        private void OnDefensePointDied(Damageable damageable)
        {
            // Unlike Destroyed, this passes Cleanup to Hide as its callback rather than tearing
            // down immediately.
            Hide(Cleanup);
        }

        private void OnDefensePointDamaged(Damageable damageable)
        {
            // Damage that arrives during a flicker is ignored rather than restarting it.
            if (_flickerCoroutine != null)
            {
                return;
            }

            _flickerCoroutine = StartCoroutine(Flicker());
        }

        /// <summary>
        /// Works image by image: each tween is yielded before imageIndex advances, so images change
        /// one after another, first toward _damagedColor and then back to their cached colors; each
        /// tween gets half the duration, 0.18 for the default 0.36.
        /// </summary>
        private IEnumerator Flicker()
        {
            int imageIndex = 0;
            while (imageIndex < _images.Length)
            {
                yield return FastTween.Tween(_defaultColors[imageIndex], _damagedColor, _flickerAnimationDuration / 2,
                    color => { _images[imageIndex].color = color; });
                imageIndex++;
            }

            imageIndex = 0;
            while (imageIndex < _images.Length)
            {
                yield return FastTween.Tween(_damagedColor, _defaultColors[imageIndex],
                    _flickerAnimationDuration / 2, color => { _images[imageIndex].color = color; });
                imageIndex++;
            }

            // Marks the flicker finished so the next damage event can start another.
            _flickerCoroutine = null;
        }

        public override void Show(Action callback = null)
        {
            gameObject.SetActive(true);
            // StopAllCoroutines also ends a running flicker, so the handle is cleared here to let
            // later damage start a new one.
            StopAllCoroutines();
            _flickerCoroutine = null;
            StartCoroutine(FadeIn());
        }

        public override void Hide(Action callback = null)
        {
            // Uses Unity's overloaded null checks to return when this component or its object has
            // already been destroyed.
            if (!this || !gameObject || !transform)
            {
                return;
            }

            StopAllCoroutines();
            StartCoroutine(FadeOut(callback));
        }

        protected override void ClearEventListeners()
        {
            // Returns when the point or its Damageable is gone; Cleanup nulls _defensePoint, so a
            // repeated call does nothing.
            if (_defensePoint == null || _defensePoint.Damageable == null)
            {
                return;
            }

            _defensePoint.Destroyed -= OnDefensePointDestroyed;
            _defensePoint.Damageable.Died -= OnDefensePointDied;
            _defensePoint.Damageable.Damaged -= OnDefensePointDamaged;
        }

        protected override void Cleanup()
        {
            // Unsubscribing must come before the reference is dropped, because ClearEventListeners
            // reads _defensePoint.
            ClearEventListeners();
            _defensePoint = null;
            OnDestroyed();
            Destroy(gameObject);
        }
    }
}
