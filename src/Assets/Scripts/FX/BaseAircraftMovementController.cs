using UnityEngine;

namespace Assets.Scripts.FX
{
    /// <summary>
    /// Handles the rotations of aircraft units
    /// </summary>
    public abstract class BaseAircraftMovementController : MonoBehaviour
    {
        #region Editor Properties

        [Header("Rotation Handling")]

        [SerializeField]
        [Tooltip("The transform to apply the rotations to. if empty will use this object's transform")]
        protected Transform TargetTransform;

        [Tooltip("The easing to apply the target rotation on the Z axis with")]
        [SerializeField]
        [Range(0.001f, 1f)]
        protected float RotationEasing = 0.09f;

        [Tooltip("The easing to apply the counter rotation back to 0 on the Y axis with")]
        [SerializeField]
        [Range(0.001f, 1f)]
        protected float CounterYRotationEasing = 0.2f;

        [Tooltip("The maximum allowed rotation on the Z axis")]
        [SerializeField]
        [Range(0, 180)]
        protected float MaxRotationZ = 60;

        [Tooltip("Across how many frames to average the rotation delta")]
        [SerializeField]
        [Range(1, 30)]
        protected int RotationAveragingFrameCount = 3;

        #endregion

        #region Private Fields

        /// <summary>
        /// The average rotation delta over RotationAveragingFrameCount frames. Serves the input system to decide where the unit is facing (-1: left, 1: right)
        /// </summary>
        protected float DeltaRotationAverage;

        /// <summary>
        /// To be filled by the extending class. Handles the direction the unit is facing and the rotation speed
        /// </summary>       
        protected BaseUnit BaseUnit;

        /// <summary>
        /// The speed of the rotation, bound to the unit's speed
        /// </summary>
        private float _rotationSpeed;

        /// <summary>
        /// Represents a vector in which to modify rotation only on the z axis at the given moment
        /// </summary>
        private Vector3 _directionBasedRotationVector;

        /// <summary>
        /// The current rotation in euler angles
        /// </summary>
        protected Vector3 CurrentRotationEuler;

        /// <summary>
        /// How the unit is facing last frame
        /// </summary>
        private Vector3 _lastForward;

        /// <summary>
        /// Represents all the deltas calculated until now, the array length is RotationAveragingFrameCount
        /// </summary>
        private float[] _lastForwardDeltas;

        #endregion


        /// <summary>
        /// Performs common awake functionality. Always call if overriding in an extending class
        /// </summary>
        protected virtual void Awake()
        {
            // The buffer holds one slot more than the averaging count, so a count of 3 averages 4
            // samples.
            _lastForwardDeltas = new float[RotationAveragingFrameCount + 1];
            for (var i = 0; i < _lastForwardDeltas.Length; i++)
            {
                _lastForwardDeltas[i] = 0;
            }

            if (TargetTransform == null)
            {
                TargetTransform = transform;
            }

            _lastForward = TargetTransform.forward;
        }

        /// <summary>
        /// Resets the rotation on disable
        /// </summary>
        private void OnDisable()
        {
            ResetRotation();
        }

        /// <summary>
        /// Sets the rotation to a zero rotation
        /// </summary>
        private void ResetRotation()
        {
            TargetTransform.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Setup the specified unit
        /// </summary>
        /// <param name="unit">The unit the rotation controller is bound to</param>
        public void Setup(BaseUnit unit)
        {
            BaseUnit = unit;
            _rotationSpeed = GetRotationSpeed(unit);
        }

        /// <summary>
        /// Extending class to return the speed used for the rotation
        /// </summary>
        /// <returns> The speed used for the rotation.</returns>
        protected virtual float GetRotationSpeed(BaseUnit unit)
        {
            return 1;
        }

        /// <summary>
        /// Rotates the aircraft according to the current direction and speed. Should be called each physics tick
        /// </summary>
        public virtual void HandleAircraftMovement()
        {
            UpdateForwardDeltas();

            DeltaRotationAverage = GetAverageDeltaRotation();

            HandleCounterRotation();

            var targetRotation = GetTargetRotation();
            UpdateRotation(targetRotation);

            // The last forward is stored after the delta has been used, so each tick compares
            // against the previous tick.
            _lastForward = BaseUnit.transform.forward;
        }

        /// <summary>
        /// Extending class to return the target rotation
        /// </summary>
        /// <returns>The target rotation</returns>
        protected virtual Vector3 GetTargetRotation()
        {
            return CalculateDirectionBasedRotation();
        }
        /// <summary>
        /// Update the current rotation. Applies a counter rotation back to 0, and to the target rotation
        /// </summary>
        /// <param name="targetRotation">The target rotation</param>
        protected virtual void UpdateRotation(Vector3 targetRotation)
        {
            // The Y counter rotation is eased back to 0 first, then the result is slerped toward
            // the target.
            CurrentRotationEuler = TargetTransform.localRotation.eulerAngles;
            CurrentRotationEuler.y = Mathf.LerpAngle(CurrentRotationEuler.y, 0, CounterYRotationEasing);
            TargetTransform.localRotation = Quaternion.Euler(CurrentRotationEuler);

            TargetTransform.localRotation = Quaternion.Slerp(TargetTransform.localRotation, Quaternion.Euler(targetRotation), RotationEasing);
        }

        /// <summary>
        /// Gets the last frame's delta on the Y axis in an angle (-180,180) range
        /// </summary>
        /// <returns> The last frame's delta on the Y axis in an angle (-180,180) range.</returns>
        private float GetLastDeltaRotation()
        {
            var deltaAngle = Vector3.Angle(BaseUnit.transform.forward, _lastForward);

            // Vector3.Angle has no sign, so the sign of the cross product's Y picks the turn
            // direction.
            if (Vector3.Cross(BaseUnit.transform.forward, _lastForward).y > 0)
            {
                deltaAngle = deltaAngle * -1;
            }

            return deltaAngle;
        }

        /// <summary>
        /// Updates the forward deltas. Each delta represents the delta in that frame divided by the time in that frame - thus getting an abstract value of how much was a delta speed base instead of time based
        /// </summary>
        private void UpdateForwardDeltas()
        {
            // The samples shift left by one, dropping the oldest, and the newest goes in the last
            // slot.
            for (var i = 0; i < _lastForwardDeltas.Length - 1; i++)
            {
                _lastForwardDeltas[i] = _lastForwardDeltas[i + 1];
            }

            // Dividing by rotation speed and the fixed timestep makes the sample a rate rather
            // than a per-tick angle. A rotation speed of zero would divide by zero.
            _lastForwardDeltas[_lastForwardDeltas.Length - 1] = ((GetLastDeltaRotation() / _rotationSpeed) / Time.fixedDeltaTime);
        }

        /// <summary>
        /// Gets the average rotation delta over RotationAveragingFrameCount frames.
        /// </summary>
        /// <returns>The average rotation delta over RotationAveragingFrameCount frames.</returns>
        private float GetAverageDeltaRotation()
        {
            var averageDeltaAngle = 0f;
            foreach (var deltaAngle in _lastForwardDeltas)
            {
                // Each sample is divided by the length as it is added, which gives the plain mean.
                averageDeltaAngle += deltaAngle / _lastForwardDeltas.Length;
            }

            return averageDeltaAngle;
        }

        /// <summary>
        /// Applies a counter rotation on the Y axis. The rotation is according to the absolute last frame's delta
        /// </summary>
        private void HandleCounterRotation()
        {
            CurrentRotationEuler = TargetTransform.localRotation.eulerAngles;
            // Subtracting this tick's yaw delta cancels the turn locally, so the model lags the
            // unit's heading and then eases back.
            TargetTransform.localRotation = Quaternion.Euler(CurrentRotationEuler.x, CurrentRotationEuler.y - GetLastDeltaRotation(), CurrentRotationEuler.z);
        }

        /// <summary>
        /// Calculates the direction based rotation according to the current average rotation delta
        /// </summary>
        /// <returns>The direction based rotation.</returns>
        protected Vector3 CalculateDirectionBasedRotation()
        {
            // Z banks opposite to the turn and grows with the average: an average of 0.5 with a
            // maximum of 60 gives -30 degrees, and it is not clamped.
            _directionBasedRotationVector.Set(TargetTransform.localRotation.x, TargetTransform.localRotation.y, -MaxRotationZ * DeltaRotationAverage);
            return _directionBasedRotationVector;
        }
    }
}
