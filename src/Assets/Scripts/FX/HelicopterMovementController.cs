/*
 * Tilts a helicopter model according to its movement, on top of the base aircraft rotation. Each
 * frame the target rotation starts from the base class's direction-based rotation. It is then
 * pitched toward a blend of the unit's local acceleration and speed, by up to _maxForwardRotationX
 * degrees scaled by how strong that movement is. After the base class applies the rotation, the
 * change in yaw since the previous frame drives a banking roll on Z. The movement calculator is
 * created in Awake using the base class's averaging frame count, so it exists before any rotation
 * is computed.
 */
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.FX {
    public class HelicopterMovementController : BaseAircraftMovementController {
        private const float FULL_MAGNITUDE_DELTA = 1f;

        [Range(0f, 180f)]
        [Tooltip("The maximum allowed forward rotation on the X axis")]
        [SerializeField]
        float _maxForwardRotationX = 30f;
        [Tooltip("The ratio of the affects of acceleration and magnitude. 0 means only acceleration affects rotation, 1 means only speed affects it")]
        [Range(0f, 1f)]
        [SerializeField]
        float _accelerationSpeedRatio = 0.3f;
        [Tooltip("A magnitude divisor for adjusting the influence of the unit's speed on the rotation")]
        [Range(0f, 100f)]
        [SerializeField]
        float _speedMagnitudeDivisor = 25f;
        [Tooltip("A magnitude multiplier for adjusting the banking (rotation on Z axis) rotation behaviour")]
        [SerializeField]
        [Range(0f, 100f)]
        float _bankingMultiplier = 15f;

        private Vector3[] _lastPositions;
        private Vector3[] _lastSpeeds;
        private Vector3 _averageAcceleration;
        private Vector3 _averageSpeed;
        private float _lastTargetRotationY;

        private MovementParameterCalculator _movementParameterCalculator;

        protected override void Awake() {
            base.Awake();
            _movementParameterCalculator = new MovementParameterCalculator(RotationAveragingFrameCount, transform.position);
        }

        protected override Vector3 GetTargetRotation() {
            // Calculate target rotation based on current direction
            Vector3 targetRotationBasedOnDirection = CalculateDirectionBasedRotation();
            Vector3 targetForwardDirection = Quaternion.Euler(targetRotationBasedOnDirection) * Vector3Util.Forward;
            Vector3 accelerationBasedDirection = CalculateAccelerationBasedDirection();
            Vector3 forwardDirectionBasedOnAcceleration = Quaternion.LookRotation(TargetTransform.forward, accelerationBasedDirection.normalized) * TargetTransform.forward;

            // The movement vector's length is at most 1, so this angle ranges from 0 to
            // _maxForwardRotationX. For example, length 0.5 with a 30 degree limit allows 15
            // degrees, converted to radians for RotateTowards.
            float maxRotationAngle = accelerationBasedDirection.magnitude * _maxForwardRotationX * Mathf.Deg2Rad;

            // Both vectors have unit length, so only the direction changes, and the turn toward
            // the movement-tilted forward is capped at maxRotationAngle.
            Vector3 addedRotationBasedOnAcceleration = Vector3.RotateTowards(targetForwardDirection, forwardDirectionBasedOnAcceleration, maxRotationAngle, FULL_MAGNITUDE_DELTA);

            return Quaternion.LookRotation(addedRotationBasedOnAcceleration).eulerAngles;
        }

        protected override void UpdateRotation(Vector3 targetRotation) {
            base.UpdateRotation(targetRotation);
            
            // Reads back the rotation the base class just applied, so the roll is layered on top
            // of its result.
            CurrentRotationEuler = TargetTransform.localRotation.eulerAngles;

            // The yaw change since the previous frame drives the roll target. For example, 2
            // degrees with a banking multiplier of 15 aims for -MaxRotationZ * 30, and
            // RotationEasing sets how quickly the roll moves toward it.
            float deltaTargetRotationY = CurrentRotationEuler.y - _lastTargetRotationY;
            _lastTargetRotationY = CurrentRotationEuler.y;

            TargetTransform.localRotation = Quaternion.Euler(CurrentRotationEuler.x,
                                                             CurrentRotationEuler.y,
                                                             Mathf.LerpAngle(CurrentRotationEuler.z, -MaxRotationZ * _bankingMultiplier * deltaTargetRotationY, RotationEasing));
        }

        /// <summary>
        /// Blends local acceleration with local speed divided by _speedMagnitudeDivisor, normalizes
        /// the blend, and scales it by the mean of the raw speed and acceleration magnitudes,
        /// capped at 1. For example, speed 0.6 and acceleration 0.2 give a length of 0.4, and a
        /// fast unit gives a length of 1.
        /// </summary>
        private Vector3 CalculateAccelerationBasedDirection() {
            _movementParameterCalculator.CalculateMovementParameters(TargetTransform, BaseUnit);
            return (Vector3.Lerp(_movementParameterCalculator.AccelerationLocal, _movementParameterCalculator.SpeedLocal / _speedMagnitudeDivisor, _accelerationSpeedRatio).normalized) * Mathf.Min((_movementParameterCalculator.SpeedLocal.magnitude + _movementParameterCalculator.AccelerationLocal.magnitude) / 2, 1f);
        }
    }
}
