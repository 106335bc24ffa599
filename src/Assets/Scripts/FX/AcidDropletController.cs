using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.FX
{
    /// <summary>
    /// A controller of the world item bound to throwing the sticky web background mechanic. Handles flight of the droplet, giving the drop a hang animation before starting to flight, and firing an event upon being colliding with the ground
    /// </summary>
    public class AcidDropletController : MonoBehaviour
    {
        #region Editor Fields

        [Header("Animation Bone")]

        [Tooltip("The bone controlling the middle of the droplet")]
        [SerializeField]
        private Transform _dropletAnimationBoneTransform;

        [Header("Curves")]

        [Tooltip("The curve describing the droplet's position along its path by progress")]
        [SerializeField]
        private AnimationCurve _dropletMovementAnimationCurve = AnimationCurve.Linear(0, 0, 1, 1);

        [Tooltip("The curve describing the droplet's scale by progress")]
        [SerializeField]
        private AnimationCurve _dropletScaleAnimationCurve = AnimationCurve.Linear(0, 0, 1, 1);

        /// <summary>
        /// The frequency of the bone droplet animation
        /// </summary>
        [Tooltip("The frequency of the droplet loop animation")]
        [SerializeField]
        private float _dropletBoneFrequency = 94;

        /// <summary>
        /// The amplitude of the bone droplet animation
        /// </summary>
        [Tooltip("The magnitude of the droplet loop animation")]
        [SerializeField]
        private float _dropletBoneAmplitude = 0.3f;

        #endregion

        #region Private Fields

        private const float PROGRESS_COMPLETE = 1;

        private Vector3 _startPosition;
        private Vector3 _endPosition;
        private Vector3 _controlPoint;
        private Vector3 _boneStartPosition;
        private float _flightDuration;
        private Transform _transform;

        #endregion

        private void Awake()
        {
            _transform = transform;
            _boneStartPosition = _dropletAnimationBoneTransform.localPosition;
        }

        /// <summary>
        /// Shoot the droplet to the given start position to end position using the give control point
        /// </summary>
        /// <param name="startPosition">Start position.</param>
        /// <param name="endPosition">End position.</param>
        /// <param name="controlPoint">Control point.</param>
        /// <param name="flightDuration">Flight duration.</param>
        public void ShootDroplet(Vector3 startPosition, Vector3 endPosition, Vector3 controlPoint, float flightDuration)
        {
            _startPosition = startPosition;
            _endPosition = endPosition;
            _controlPoint = controlPoint;
            _flightDuration = flightDuration;

            StartCoroutine(HandleDropletFlightAnimation());
        }

        /// <summary>
        /// Handles moving the droplet object to fly in the given trajectory
        /// </summary>
        /// <returns>The routine</returns>
        private System.Collections.IEnumerator HandleDropletFlightAnimation()
        {
            _transform.position = _startPosition;
            var progress = 0f;
            var waitForEndOfFrame = new WaitForEndOfFrame();
            // The loop runs until progress passes 1, so the last step can overshoot; the call
            // after the loop snaps the droplet to the end.
            while (progress <= PROGRESS_COMPLETE)
            {
                // With a flight duration of 0.5 and 60 frames a second, each frame adds about
                // 0.033, so the flight takes about 30 frames. A duration of zero gives infinite
                // progress.
                progress += Time.deltaTime / _flightDuration;
                SetDropletTransform(progress);

                yield return waitForEndOfFrame;
            }

            SetDropletTransform(PROGRESS_COMPLETE);
            // The argument is passed to SafeInvoke on an event that takes no parameters.
            DropHit.SafeInvoke(true);
        }

        /// <summary>
        /// Set the transform of the droplet and its bone along the path using the given progress
        /// </summary>
        /// <param name="progress">Progress along the path</param>
        private void SetDropletTransform(float progress)
        {
            var previousPosition = _transform.position;

            _transform.position = GetPositionOnCurve(_dropletMovementAnimationCurve.Evaluate(progress));
            // Facing follows the last step of movement; when the position has not changed the
            // forward vector is zero.
            _transform.forward = _transform.position - previousPosition;
            _transform.localScale = Vector3Util.One * _dropletScaleAnimationCurve.Evaluate(progress);
            // The bone wobble uses global time, so it keeps going at the same phase whatever the
            // progress is.
            _dropletAnimationBoneTransform.localPosition = _boneStartPosition + (Vector3Util.Up * Mathf.Sin((Time.time * _dropletBoneFrequency)) * _dropletBoneAmplitude);
        }

        /// <summary>
        /// Returns a position on the droplet path using the given progress
        /// </summary>
        /// <param name="progress">The progress.</param>
        private Vector3 GetPositionOnCurve(float progress)
        {
            // This is a quadratic Bezier by nested lerps: at progress 0.5 it gives 0.25·start +
            // 0.5·control + 0.25·end.
            return Vector3.Lerp(Vector3.Lerp(_startPosition, _controlPoint, progress), Vector3.Lerp(_controlPoint, _endPosition, progress), progress);
        }

        /// <summary>
        /// Fired when the droplet has hit the ground and landed
        /// </summary>
        public event System.Action DropHit;
    }
}
