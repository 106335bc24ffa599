/*
 * Places a screen-edge marker for one bound target, either a monster or a plain transform such as
 * a defense point, and hides it while the target is on screen. A bind call picks the current icon
 * and arrow pair. Each frame Update projects the target to screen space and hides the marker if
 * the target lies inside the offset margin. Otherwise it clamps the marker to that margin, aims
 * the arrow from the local player's unit, and lets the monster's state decide visibility.
 * SetVisible always toggles the current icon and arrow as one pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Beebyte.Obfuscator;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;

namespace Assets.Scripts.UI {
    public class OutOfScreenIndicator : MonoBehaviour {
        // Components
        [Tooltip("The transform of the arrow pointing towards the monster")]
        [SerializeField] private Transform _arrowTransform;

        /// <summary>
        /// Used both as the inner margin for IsInScreen and as the clamp margin, so a target within
        /// this many pixels of an edge already counts as off screen.
        /// </summary>
        [Tooltip("Desired offset of the indicator from the edge of the screen")]
        [SerializeField] private float _offset = 15;

        [Tooltip("The colored arrow for pointing towards a monster")]
        [SerializeField] private GameObject _monsterArrow;

        [Tooltip("The colored arrow for pointing towards a defense point")]
        [SerializeField] private GameObject _defensePointArrow;

        [Tooltip("An array of structs referencing the gameobject of a monster icons, and the type of the monster it displays")]
        [SerializeField] private MonsterTypeImage[] _monsterIcons;

        [Tooltip("The gameobject of the Defense Point icons")]
        [SerializeField] private GameObject _defensePointIcon;

        // References
        private Transform _targetTransform;
        /// <summary>
        /// Set only by the monster overload of BindToTarget; HandleIndicatorVisibility reads null
        /// as a non-monster target.
        /// </summary>
        private BaseMonster _targetMonster;
        /// <summary>
        /// These must be set by a bind call before SetVisible runs, since SetVisible reads them
        /// directly.
        /// </summary>
        private GameObject _currentIcon;
        private GameObject _currentArrow;

        // Properties
        public Transform TargetTransform {
            get { return _targetTransform; }
        }

        public BaseMonster TargetMonster {
            get { return _targetMonster; }
        }

        #region MonoBehaviour methods

        /// <summary>
        /// Starting with every icon and arrow inactive lets SetVisible's activeSelf check work: a
        /// freshly bound icon is inactive, so SetVisible(true) really shows it.
        /// </summary>
        private void Awake()
        {
            // Hide all the monster icons as a precaution
            foreach (var monster in _monsterIcons)
            {
                monster.MonsterImage.SetActive(false);
            }

            // Hide the defense point icon as a precaution
            _defensePointIcon.SetActive(false);

            // Hide all arrows
            _monsterArrow.SetActive(false);
            _defensePointArrow.SetActive(false);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Bind the indicator with the target
        /// </summary>
        public void BindToTarget(BaseMonster monster)
        {
            // MonsterTypeImage is a class, so FirstOrDefault yields null when no entry matches the
            // monster's type. On a fresh indicator nothing is then bound, and Update finds a null
            // target and disables the component.
            var monsterImage = _monsterIcons.FirstOrDefault(monsterTypeImage => monsterTypeImage.MonsterType == monster.Type);
            if(monsterImage == null)
            {
                Debug.LogErrorFormat("Matching icon for monster type {0} not found in out of screen indicator icons array", monster.Type);
                return;
            }

            _targetMonster = monster;
            _targetTransform = monster.transform;
            _currentIcon = monsterImage.MonsterImage;
            _currentArrow = _monsterArrow;

            // Show the monster icon when binding to a valid monster
            SetVisible(true);
        }

        /// <summary>
        /// Bind the indicator with the target
        /// </summary>
        public void BindToTarget(Transform targetTransform)
        {
            _targetTransform = targetTransform;
            // Deactivating the icon first guarantees that SetVisible(true) passes its activeSelf
            // check and activates the icon and the defense point arrow together.
            _defensePointIcon.SetActive(false);
            _currentIcon = _defensePointIcon;
            _currentArrow = _defensePointArrow;
            SetVisible(true);
        }

        /// <summary>
        /// With the default of 5 iterations and PulseTween's default of 0.72 s per iteration, a
        /// pulse lasts about 3.6 s.
        /// </summary>
        public void Pulse(int pulseIterations = 5)
        {
            StartCoroutine(PulseTween(pulseIterations));
        }

        #endregion

        #region Private methods

        private IEnumerator PulseTween(int pulseIterations, float tweenDuration = 0.72f, float maxSize = 1.25f)
        {
            // Each tween value multiplies this captured scale, so every cycle grows to 1.25 times
            // this scale, shrinks back, and the object ends at its starting scale.
            var originalScale = transform.localScale;
            while (pulseIterations > 0)
            {
                // Each half-cycle gets half of tweenDuration, 0.36 s with the default, and is
                // awaited before the next one starts.
                yield return FastTween.Tween(1, maxSize, tweenDuration / 2, (scale) =>
                {
                    transform.localScale = originalScale * scale;
                }, TweenEases.EaseType.linear);
                yield return FastTween.Tween(maxSize, 1, tweenDuration / 2, (scale) =>
                {
                    transform.localScale = originalScale * scale;
                }, TweenEases.EaseType.linear);
                --pulseIterations;
            }
            yield break;
        }

        private void Update()
        {
            // A destroyed or never-bound target passes Unity's null check, and the component then
            // stops its own updates.
            if (_targetTransform == null)
            {
                enabled = false;
                return;
            }

            // Until the local player and unit exist, the marker is left as it was, because the
            // arrow needs the unit's screen position.
            if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null)
            {
                return;
            }

            // Convert target world to screen space position, on screen position is used multiple times as an optimization
            var targetScreenPosition = Camera.main.WorldToScreenPoint(_targetTransform.position);

            // If target is in screen we don't need the indicator
            if (IsInScreen(targetScreenPosition))
            {
                SetVisible(false);
                return;
            }

            // Clamp indicator to the screen
            targetScreenPosition = ClampIndicatorPositionToScreen(targetScreenPosition);

            // Set indicator arrow direction towards the target from the current unit position
            SetArrowDirection(targetScreenPosition);

            // Runs last, so an in-range or burrowed monster is hidden even though it is off screen
            // and its marker has already moved.
            HandleIndicatorVisibility();
        }

        private void HandleIndicatorVisibility()
        {
            // This is not a monster, it's a base definition, show icon
            if (_targetMonster == null)
            {
                SetVisible(true);
                return;
            }

            // Burrowed monsters are not shown
            if (_targetMonster.IsBurrowed)
            {
                SetVisible(false);
                return;
            }

            // See if monster is still in current camera client range
            var inRange = CameraManager.instance.IsMonsterInRange(_targetMonster);
            SetVisible(!inRange);
        }

        private void SetArrowDirection(Vector3 targetScreenPosition)
        {
            if (!PlayerControllerClient.Me || !PlayerControllerClient.Me.Unit)
            {
                return;
            }

            // Both points are in screen space, so the arrow aims from the player's drawn unit
            // toward the clamped marker position, not the raw target.
            var direction = targetScreenPosition - Camera.main.WorldToScreenPoint(PlayerControllerClient.Me.Unit.VisualTransform.position);
            _arrowTransform.up = direction.normalized;
        }

        /// <summary>
        /// Clams the indicator position to be inside the screen space accounting for the defined offset
        /// </summary>
        private Vector3 ClampIndicatorPositionToScreen(Vector3 targetScreenPosition)
        {
            // Implement offset and screen clamping
            targetScreenPosition.x = Mathf.Clamp(targetScreenPosition.x, _offset, Screen.width - _offset);
            // Each axis is clamped on its own. On a 1080 px tall screen with offset 15, y = -40
            // becomes 15 and y = 1200 becomes 1065, so a corner target ends up in the corner.
            targetScreenPosition.y = Mathf.Clamp(targetScreenPosition.y, _offset, Screen.height - _offset);

            // Update indicator current position to the clamped position
            transform.position = targetScreenPosition;

            return targetScreenPosition;
        }

        /// <summary>
        /// Checks if the target is in the screen bounds taking an offset into account
        /// </summary>
        private bool IsInScreen(Vector3 targetScreenPosition)
        {
            // The bounds are inclusive, so a point exactly on the margin counts as on screen.
            var inScreen = targetScreenPosition.x >= _offset &&
                           targetScreenPosition.x <= Screen.width - _offset &&
                           targetScreenPosition.y >= _offset &&
                           targetScreenPosition.y <= Screen.height - _offset;
            return inScreen;
        }

        private void SetVisible(bool show)
        {
            // The arrow has no check of its own and simply follows the icon's state.
            if (show == _currentIcon.activeSelf)
            {
                return;
            }

            _currentIcon.SetActive(show);
            _currentArrow.SetActive(show);
        }

        // Type info for culling indicators correctly
        [Serializable]
        public class MonsterTypeImage
        {
            /// <summary>
            /// Serializable so the array can be filled in the Inspector. BindToTarget matches
            /// MonsterType against the monster's Type and shows MonsterImage.
            /// </summary>
            public GameObject MonsterImage;
            public UnitType MonsterType;
        }
        #endregion
    }
}
