/*
 * Places an indicator under an ability's owner and fades its images in and out as the ability
 * activates and deactivates. BindToAbility uses the radial fill image with optional slice borders,
 * and BindToAbilityRectangle uses the rectangle image. Both go through BaseAbilityBind, then
 * record each chosen image's prefab alpha and set it to zero so the indicator starts hidden.
 * SetActive tweens every visible image between zero and its recorded alpha. A forced state set by
 * SetForcefullyActivateState overrides the activation events until it is cleared. A bind call must
 * come before any activation, because SetActive reads _images and _originalAlpha.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Abilities;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Player {
    public class RangeIndicator : MonoBehaviour {
        [Tooltip("The fill (radial slice) image component")]
        [SerializeField]
        private Image _fillImage;
        [Tooltip("The left border image's transform")]
        [SerializeField]
        private Transform _leftBorder;
        [Tooltip("The right border image's transform")]
        [SerializeField]
        private Transform _rightBorder;
        [Tooltip("The background image's transform")]
        [SerializeField]
        private Transform _circleImage;
        [Tooltip("Rectangle abilities transform")]
        [SerializeField]
        private RectTransform _rectangleImage;

        /// <summary>
        /// Local height above the owner at which the indicator sits.
        /// </summary>
        private const float Y_POSITION_OFFSET = 0.22f;

        /// <summary>
        /// Prefab alpha of each image, by index in _images; the target of a fade-in.
        /// </summary>
        private float[] _originalAlpha;
        private List<Image> _images;

        private bool _isActive;
        /// <summary>
        /// While set, ability activation and deactivation events are ignored.
        /// </summary>
        private bool _isForcefullyActivated;

        /// <summary>
        /// The rectangle's prefab width is multiplied by width on top of the uniform range scale;
        /// for example, 100 times 1.5 gives 150. All circular pieces are hidden.
        /// </summary>
        public void BindToAbilityRectangle(BaseAbility baseAbility, Transform owner, float range, float width, float castDistance = 0f) {
            BaseAbilityBind(baseAbility, range, owner, castDistance);

            var sizeDelta = _rectangleImage.sizeDelta;
            sizeDelta.x = sizeDelta.x *width ;
            _rectangleImage.sizeDelta = sizeDelta;

            _rectangleImage.gameObject.SetActive(true);

            _leftBorder.gameObject.SetActive(false);
            _rightBorder.gameObject.SetActive(false);
            _fillImage.gameObject.SetActive(false);
            _circleImage.gameObject.SetActive(false);
            // Only the rectangle image takes part in fading for this shape.
            _images = new List<Image> { _rectangleImage.GetComponent<Image>() };
            _originalAlpha = new float[_images.Count];
            for (var i = 0; i < _images.Count; i++) {
                if (_images[i] == null) {
                    Debug.LogError("Missing image in Range Indicator prefab");
                }
                _originalAlpha[i] = _images[i].color.a;
                var color = _images[i].color;
                color.a = 0f;
                _images[i].color = color;
            }
        }

        /// <summary>
        /// angle is in degrees; 360 or more gives a full circle with both borders hidden.
        /// </summary>
        public void BindToAbility(BaseAbility baseAbility, float range, Transform owner, float angle = 360, float castDistance = 0f) {

            BaseAbilityBind(baseAbility, range, owner, castDistance);

            var isSlice = angle < 360;

            // For example, angle 90 gives fillAmount 0.25, the indicator yawed by -45 (half the
            // angle), and the right border rotated by the full -90.
            _fillImage.fillAmount = angle / 360f;

            transform.localRotation = Quaternion.Euler(90, -angle / 2f, 0);
            _rightBorder.localRotation = Quaternion.Euler(0, 0, -angle);
            _leftBorder.gameObject.SetActive(isSlice);
            _rightBorder.gameObject.SetActive(isSlice);

            _rectangleImage.gameObject.SetActive(false);

            // The borders are listed even when hidden; SetActive skips inactive images.
            _images = new List<Image> { _fillImage, _leftBorder.GetComponent<Image>(), _rightBorder.GetComponent<Image>(), _circleImage.GetComponent<Image>() };
            _originalAlpha = new float[_images.Count];
            for (var i = 0; i < _images.Count; i++) {
                if (_images[i] == null) {
                    Debug.LogError("Missing image in Range Indicator prefab");
                }
                _originalAlpha[i] = _images[i].color.a;
                var color = _images[i].color;
                color.a = 0f;
                _images[i].color = color;
            }
        }

        /// <summary>
        /// Shared setup. The scale is uniform, so a range of 8 gives 8 on each axis. The indicator
        /// is parented to the owner and pushed forward along local z by castDistance, then
        /// subscribes to the ability's activation events.
        /// </summary>
        void BaseAbilityBind(BaseAbility baseAbility, float range, Transform owner, float castDistance) {
            transform.localScale = new Vector3(range, range, range);

            transform.SetParent(owner);
            transform.localPosition = new Vector3(0f, Y_POSITION_OFFSET, castDistance);

            baseAbility.Activated += OnAbilityActivated;
            baseAbility.Deactivated += OnAbilityDeactivated;

            baseAbility.BindToRangeIndicator(this);
        }

        /// <summary>
        /// Forcing on shows the indicator whatever the ability does; forcing off hides it even
        /// while the ability is active.
        /// </summary>
        public void SetForcefullyActivateState(bool isForcefullyActivated) {
            if (_isForcefullyActivated == isForcefullyActivated) { return; }   // Already set to this state

            SetActive(isForcefullyActivated);

            _isForcefullyActivated = isForcefullyActivated;
        }

        private void OnAbilityActivated() {
            if (_isActive || _isForcefullyActivated) return;
            SetActive(true);
        }

        private void SetActive(bool isActive) {
            _isActive = isActive;
            // Stopping running fades keeps two directions from fighting. A new fade starts from
            // its fixed start value, not the current alpha.
            StopAllCoroutines();
            for (var i = 0; i < _images.Count; i++) {
                // Images on inactive objects, such as hidden borders, are neither faded in nor
                // out.
                if (!_images[i].gameObject.activeInHierarchy) continue;
                if (isActive) {
                    StartCoroutine(SetIndicatorAlpha(_images[i], 0f, _originalAlpha[i]));
                } else {
                    StartCoroutine(SetIndicatorAlpha(_images[i], _originalAlpha[i], 0f));
                }
            }
        }

        private void OnAbilityDeactivated() {
            if (!_isActive || _isForcefullyActivated) return;
            SetActive(false);
        }

        private IEnumerator SetIndicatorAlpha(Image image, float from, float to) {
            // The start alpha is applied at once, then FastTween moves it to the target over 0.5;
            // only alpha changes, and the captured color keeps RGB.
            var color = image.color;
            color.a = from;
            image.color = color;
            yield return FastTween.Tween(from, to, 0.5f, (float f) => {
                color.a = f;
                image.color = color;
            });
        }
    }
}
