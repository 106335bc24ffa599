using UnityEngine;

namespace Assets.Scripts.AI.Prediction
{
    /// <summary>
    /// Measures how fast its unit moves on the ground plane, smoothed over the last frames.
    /// </summary>
    public class Speedometer : MonoBehaviour
    {
        /// <summary>
        /// Share of each new frame's speed in the smoothed speed.
        /// </summary>
        private const float Smoothing = 0.2f;

        private Vector3 _lastPosition;
        private float _speed;

        private void Start()
        {
            _lastPosition = transform.position;
        }

        private void Update()
        {
            if (Time.deltaTime <= 0f)
            {
                return;
            }

            var moved = transform.position - _lastPosition;
            moved.y = 0f;
            _lastPosition = transform.position;
            _speed = Mathf.Lerp(_speed, moved.magnitude / Time.deltaTime, Smoothing);
        }

        /// <summary>
        /// Units per second.
        /// </summary>
        public float GetCurrentSpeed()
        {
            return _speed;
        }
    }
}
