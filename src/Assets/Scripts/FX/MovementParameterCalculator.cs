/*
 * Smooths a unit's movement over a sliding window of recent positions. Each
 * CalculateMovementParameters call shifts the window by one, stores the unit's current position
 * and its displacement since the previous call, and then averages speed, speed magnitude and
 * acceleration over the window. The averages are rotated by the target transform's rotation.
 * Speeds are displacements per call, not per second, so the values depend on how often the method
 * is called.
 */
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.FX
{
    public class MovementParameterCalculator
    {
        public Vector3[] LastPositions;
        public Vector3[] LastSpeeds;

        public Vector3 AverageAcceleration;
        public Vector3 AverageSpeed;
        public float AverageSpeedMagnitude;

        public Vector3 AccelerationLocal;
        public Vector3 SpeedLocal;

        private Vector3 _currentSpeed;

        public MovementParameterCalculator(int buffer, Vector3 initialPosition)
        {
            // The window holds buffer + 1 entries; buffer must be at least 1, because UpdateBuffer
            // reads the second-to-last entry.
            LastPositions = new Vector3[buffer + 1];
            LastSpeeds = new Vector3[buffer + 1];

            for (int i = 0; i < LastPositions.Length; i++)
            {
                // Seeding with the starting position keeps the first speeds at zero instead of
                // producing a jump from the origin.
                LastPositions[i] = initialPosition;
                LastSpeeds[i] = Vector3.zero;
            }
        }

        public void CalculateMovementParameters(Transform targetTransform, BaseUnit baseUnit)
        {
            // The shift has to happen first, so that the second-to-last slot holds the previous
            // call's position when the new displacement is taken.
            PromoteBufferFrame();
            UpdateBuffer(baseUnit.transform.position);

            AverageAcceleration = Vector3Util.Zero;
            AverageSpeed = Vector3Util.Zero;
            AverageSpeedMagnitude = 0f;

            //basic average between the entries of the (speed) buffer
            for (int i = LastSpeeds.Length - 1; i >= 0; i--)
            {
                _currentSpeed = LastSpeeds[i];

                AverageSpeed += _currentSpeed;
                AverageSpeedMagnitude += _currentSpeed.magnitude;

                //skip the (i=0) == first position because it will be around 0, we want a solid average
                if (i == 0)
                {
                    continue;
                }

                AverageAcceleration += (LastSpeeds[i] - LastSpeeds[i - 1]) / (LastSpeeds.Length - 1);
            }

            AverageSpeed /= LastSpeeds.Length;
            AverageSpeedMagnitude /= LastSpeeds.Length;
            AverageAcceleration /= LastSpeeds.Length;

            AccelerationLocal = targetTransform.rotation * AverageAcceleration;
            // The averaged speed is divided by the unit's CalculatedMovementSpeed; under float
            // division a zero speed yields infinite or NaN components.
            SpeedLocal = targetTransform.rotation * AverageSpeed / baseUnit.CalculatedMovementSpeed;
        }

        private void PromoteBufferFrame()
        {
            // The oldest entry is overwritten and the last slot is left for UpdateBuffer to fill.
            for (int i = 0; i < LastPositions.Length - 1; i++)
            {
                LastPositions[i] = LastPositions[i + 1];
                LastSpeeds[i] = LastSpeeds[i + 1];
            }
        }

        public void UpdateBuffer(Vector3 lastPosition)
        {
            LastPositions[LastPositions.Length - 1] = lastPosition;
            // The speed is the displacement since the previous call, with no division by elapsed
            // time.
            LastSpeeds[LastSpeeds.Length - 1] = lastPosition - LastPositions[LastPositions.Length - 2]; //position - oldposition = Speed
        }
    }
}
