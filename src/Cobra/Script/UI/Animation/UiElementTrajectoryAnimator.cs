/*
 * Flies UI elements along curves set in the Inspector, either an existing transform or a burst of
 * prefab copies spawned one after another. Each element gets its own coroutine. Every frame it
 * derives a time fraction and from it the scale, the rotation and a sideways-shifted target, then
 * moves the element toward that target. When a flight ends the element may be destroyed, and
 * events report the first arrival and each arrival.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Cobra.Script.UI.Animation
{
    public class UiElementTrajectoryAnimator : MonoBehaviour
    {
        public event Action ElementReachedTarget;
        public event Action FirstTimeReachedTarget;

        [Tooltip("Parent canvas to play animation in")]
        [SerializeField] private Transform _parentForAnimatedPrefabs;

        [Tooltip("Animation duuration")]
        [SerializeField] private float _animationDuration;

        [Tooltip("Curve represents object's movement. Y axis: distance between object to animation target")]
        [SerializeField] private AnimationCurve _movementCurve;

        [Tooltip("Curve represents object's scale over animation")]
        [SerializeField] private AnimationCurve _scaleOverDistanceCurve;

        [Tooltip("Animated element's X rotation over distance")]
        [SerializeField] private AnimationCurve _rotationXOverDistance;

        [Tooltip("Animated element's Y rotation over distance")]
        [SerializeField] private AnimationCurve _rotationYOverDistance;

        [Tooltip("Animated element's Z rotation over distance")]
        [SerializeField] private AnimationCurve _rotationZOverDistance;

        [Tooltip("Curve describes target deviation from original position during animation")]
        [SerializeField] private AnimationCurve _targetDeviationCurve;

        [Tooltip("How far target deviates from original position by X axis"), Range(-1000, 1000)] 
        [SerializeField] private float _targetXMaxDeviation;

        [Tooltip("How far target deviates from original position by Y axis"), Range(-1000, 1000)] 
        [SerializeField] private float _targetYMaxDeviation;

        public float AnimationDurationMultiplier;
        public float AnimationDuration { get { return _animationDuration * AnimationDurationMultiplier; } }
        /// <summary>
        /// Set to false by each prefab animation so FirstTimeReachedTarget fires once for that
        /// batch; AnimateElement does not reset it.
        /// </summary>
        bool _isFirstReached;
        private void Awake()
        {
            AnimationDurationMultiplier = 1f;
        }

        public void AnimateWithInstantiatePrefab(PrefabTrajectoryAnimationRequest request)
        {
            _isFirstReached = false;
            // Prefab flights use the base duration; AnimationDurationMultiplier applies only to
            // AnimateElement.
            StartCoroutine(AnimateElementsFlight(request, _parentForAnimatedPrefabs, _animationDuration, true));
        }

        public void AnimateElement(ExistsElementTrajectoryAnimationRequest request)
        {
            StartCoroutine(InternalAnimateElementFlight(request.ElementToAnimate, Time.time, AnimationDuration, request));
        }

        private Transform InstantiateAnimatedPrefab(GameObject prefab, Transform parentTransform, bool parentToTransform)
        {
            if (prefab == null)
            {
                return null;
            }

            // When parentToTransform is false the copy is created with no parent, at the scene
            // root.
            Transform parent = parentToTransform ? parentTransform : null;
            GameObject gameElementInstance = Instantiate(prefab, parent);
            return gameElementInstance.GetComponent<Transform>();
        }

        private IEnumerator AnimateElementsFlight(PrefabTrajectoryAnimationRequest request, Transform parentTransform, float animationDuration, bool parentToCanvas)
        {
            // Each copy's flight starts at its own spawn time, so copies arrive
            // DelayBetweenInstantiation apart. A count of zero or less spawns nothing and raises
            // no events.
            for (int i = 0; i < request.ParticlesAmount; i++)
            {
                Transform prefabInstance = InstantiateAnimatedPrefab(request.PrefabToInstantiate, parentTransform, parentToCanvas);
                StartCoroutine(InternalAnimateElementFlight(prefabInstance, Time.time, animationDuration, request));
                yield return new WaitForSeconds(request.DelayBetweenInstantiation);
            }
        }

        private IEnumerator InternalAnimateElementFlight(Transform element, float initialTime, float duration, BaseTrajectoryAnimationRequest baseRequest)
        {
            float timeFactor = 0;
            // The body runs at least once, and the loop ends after the first frame whose
            // timeFactor exceeds 1.
            do
            {
                // timeFactor is the elapsed fraction of duration: a flight started at 10.0 with
                // duration 2 gives 0.5 on a frame at 11.0. Scale and target deviation read
                // timeFactor directly, while rotation and position read movementFactor, the
                // movement curve's output.
                timeFactor = (Time.time - initialTime) / duration;
                
                float movementFactor = _movementCurve.Evaluate(timeFactor);
                element.localScale = Vector3.one * _scaleOverDistanceCurve.Evaluate(timeFactor);

                Vector3 elementRotation = element.eulerAngles;
                // Curve values are fractions of a full turn: 0.25 gives 90 degrees.
                elementRotation.x = _rotationXOverDistance.Evaluate(movementFactor) * 360f;
                elementRotation.y = _rotationYOverDistance.Evaluate(movementFactor) * 360f;
                elementRotation.z = _rotationZOverDistance.Evaluate(movementFactor) * 360f;
                element.eulerAngles = elementRotation;

                Vector3 deviatedTargetPosition = baseRequest.ToPosition;
                float evaluatedTargetDeviation = _targetDeviationCurve.Evaluate(timeFactor);
                // The target shifts by the deviation curve times each axis maximum, bending the
                // path; a curve value of 0.2 with an X maximum of 300 moves it 60 units on x.
                deviatedTargetPosition.x += evaluatedTargetDeviation * _targetXMaxDeviation;
                deviatedTargetPosition.y += evaluatedTargetDeviation * _targetYMaxDeviation;
                // Vector3.Lerp clamps movementFactor to 0 to 1, so curve values outside that range
                // do not overshoot the endpoints.
                element.position =  Vector3.Lerp(baseRequest.FromPosition, deviatedTargetPosition,  movementFactor);
              
                yield return null;
            } while (timeFactor <= 1);

            if (baseRequest.DestroyWhenTargetReached)
            {
                Destroy(element.gameObject);
            }

            // FirstTimeReachedTarget is raised before ElementReachedTarget, and only for the first
            // element to finish since the flag was last reset.
            if (!_isFirstReached)
            {
                FirstTimeReachedTarget.SafeInvoke();
                _isFirstReached = true;
            }

            ElementReachedTarget.SafeInvoke();
        }

        /// <summary>
        /// Uses the base duration without the multiplier, matching what
        /// AnimateWithInstantiatePrefab passes.
        /// </summary>
        public float GetFlyingAnimationDurationForAmount(int amount, float delayBetweenInstances)
        {
            // The last copy starts (amount - 1) delays after the first. For example, a duration of 2
            // with 3 copies and a delay of 0.5 gives 2 + 2*0.5 = 3.
            return _animationDuration + (amount - 1) * delayBetweenInstances;
        }
    }
}
