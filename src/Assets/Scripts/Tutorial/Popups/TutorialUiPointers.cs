/*
 * Places and animates one tutorial hand pointer over UI elements. TutorialUiPointable components
 * register here by position type. ActivateUiPointer reparents the pointer container under a
 * registered element or a given RectTransform and applies an offset and rotation. Once the
 * container is active, it raises the pointer canvas above its host canvas and fires the animator
 * trigger for the animation type. ActivateUiFollowPointer instead places the container under
 * _container, and LateUpdate moves it each frame to the screen point of a world Transform seen by
 * the main camera. StopHandpointerAnimation places it there again and clears the follow target.
 * InternalInit builds the map from animation type to trigger that every activation reads.
 */
using System.Collections.Generic;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Popups
{
    public class TutorialUiPointers : MonoSingleton<TutorialUiPointers>
    {
        [SerializeField]
        [Tooltip("The rect transform of the pointer container")]
        private RectTransform _handpointerContainer;

        [SerializeField]
        [Tooltip("The rect transform of the actual pointer")]
        private RectTransform _handpointer;

        [SerializeField]
        [Tooltip("The animator of component of the pointer")]
        private Animator _handpointerAnimator;

        [SerializeField]
        [Tooltip("The handpointer canvas")]
        private Canvas _handpointerCanvas;
        
        [SerializeField]
        [Tooltip("The pointer container")]
        private RectTransform _container;

        /// <summary>
        /// Holds one element per position type; RegisterTutorialUiPointable uses Add, so a second
        /// element with the same type throws while the first is still registered.
        /// </summary>
        private readonly IDictionary<HandpointerPositionType, TutorialUiPointable> _tutorialUiPointables = new Dictionary<HandpointerPositionType, TutorialUiPointable>();

        /// <summary>
        /// Non-null only in follow mode; every other activation and the stop clear it, so that
        /// LateUpdate stops overriding the position.
        /// </summary>
        private Transform _targetTransform;
        private IDictionary<HandpointerAnimationType, int> _triggerHashByAnimationType;

        public void ActivateUiPointer(HandpointerPositionType position, HandpointerAnimationType animationType = HandpointerAnimationType.Click)
        {
            _targetTransform = null;

            // Throws KeyNotFoundException if no element has registered this position yet.
            TutorialUiPointable tutorialUiPointable = _tutorialUiPointables[position];
            PlayHandpointerAnimationInternal(tutorialUiPointable, animationType);
        }

        public void ActivateUiPointer(RectTransform rectTransform, HandpointerAnimationType animationType = HandpointerAnimationType.Click, Vector2 offset = default(Vector2))
        {
            _targetTransform = null;
            // With worldPositionStays false, the local values set below are read in the target's
            // space.
            _handpointerContainer.SetParent(rectTransform, false);
            // An animation type missing from the map throws here, before anything waits.
            var trigger = _triggerHashByAnimationType[animationType];
            _handpointer.localPosition = offset;
            _handpointer.localRotation = Quaternion.identity;
            _handpointerContainer.anchoredPosition = Vector2.zero;

            // Sorting order and trigger are applied only when the promise from
            // WaitForGameObjectActive completes.
            _handpointerContainer.gameObject.WaitForGameObjectActive().Done(() =>
            {
                UpdateHandpointerSortingOrder();
                _handpointerAnimator.TrySetTrigger(trigger);
            });
        }

        public void ActivateUiFollowPointer(Transform targetTransform, HandpointerAnimationType animationType = HandpointerAnimationType.Click)
        {
            _handpointerContainer.SetParent(_container, false);
            _handpointer.localPosition = Vector2.zero;
            _handpointer.localRotation = Quaternion.identity;
            _targetTransform = targetTransform;
            // Null skips reparenting, so the reset position and rotation set above are kept.
            PlayHandpointerAnimationInternal(null, animationType);
        }

        public void StopHandpointerAnimation()
        {
            _handpointerContainer.SetParent(_container, false);
            _handpointer.localRotation = Quaternion.identity;
            _targetTransform = null;
            _handpointerAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.StopHandpointerClick]);
        }

        private void UpdateHandpointerSortingOrder()
        {
            var sortingOrder = _handpointerContainer.GetParentCanvasSortingOrder();
            // For example, a host canvas with sorting order 10 gives the pointer canvas 11, so it
            // draws on top.
            _handpointerCanvas.sortingOrder = sortingOrder + 1;
        }

        private void PlayHandpointerAnimationInternal(TutorialUiPointable tutorialUiPointable, HandpointerAnimationType animationType = HandpointerAnimationType.Click)
        {
            if(tutorialUiPointable != null)
            {
                _handpointerContainer.SetParent(tutorialUiPointable.RectTransform, false);
                _handpointer.localPosition = tutorialUiPointable.HandpointerPositionOffset;
                _handpointer.localRotation = Quaternion.Euler(0, 0, tutorialUiPointable.HandpointerRotation);
            }

            var trigger = _triggerHashByAnimationType[animationType];
            // Pins the container to the anchor of whichever parent it now has.
            _handpointerContainer.anchoredPosition = Vector2.zero;
            _handpointerContainer.gameObject.WaitForGameObjectActive().Done(() =>
            {
                UpdateHandpointerSortingOrder();
                _handpointerAnimator.TrySetTrigger(trigger);
            });
        }

        /// <summary>
        /// LateUpdate runs after all Update calls, so the pointer uses the target's final position
        /// for the frame.
        /// </summary>
        private void LateUpdate()
        {
            if (_targetTransform == null)
            {
                return;
            }

            _handpointerContainer.position = GetFollowPosition();
        }

        private Vector3 GetFollowPosition()
        {
            var pos = _targetTransform.position;
            // Needs a camera tagged MainCamera; the result is in screen pixels, with z as the
            // depth from the camera.
            return Camera.main.WorldToScreenPoint(pos);
        }

        protected override void InternalInit()
        {
            _triggerHashByAnimationType = new Dictionary<HandpointerAnimationType, int>()
            {
                { HandpointerAnimationType.Click, AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.HandpointerClick] },
                { HandpointerAnimationType.SwipeLeft, AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.HandpointerSwipeLeft] },
                { HandpointerAnimationType.SwipeRight, AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.HandpointerSwipeRight] },
                { HandpointerAnimationType.ClickAndHold, AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.HandpointerClickAndHold] }
            };
        }

        protected override void InternalOnDestroy()
        {
            _tutorialUiPointables.Clear();
        }

        public void RegisterTutorialUiPointable(TutorialUiPointable tutorialUiPointable)
        {
            _tutorialUiPointables.Add(tutorialUiPointable.HandpointerPositionType, tutorialUiPointable);
        }

        public void RemoveTutorialUiPointable(TutorialUiPointable tutorialUiPointable)
        {
            // Removes whatever element is registered under this position type.
            _tutorialUiPointables.Remove(tutorialUiPointable.HandpointerPositionType);
        }
    }
}
