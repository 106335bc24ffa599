/*
 * Spins a target Transform around its Y axis. While idle it turns at a steady speed, while dragged
 * it follows the horizontal mouse movement, and after release it coasts with a decaying speed.
 * Update reads the mouse button each frame. TryStartDragging begins a drag only when the
 * EventSystem's current selection is this object. TryDrag rotates by each frame's mouse delta and
 * records it in a ring buffer, and TryStopDragging turns the buffered deltas into a release
 * velocity that TryHandleVelocity decays frame by frame. Start must run before any drag because it
 * creates that buffer.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI
{
    public class SwipeRotator : MonoBehaviour
    {
        [Tooltip("Target that will be rotated")] [SerializeField]
        private Transform _target;

        private Vector3 _rotationVector3;

        [Range(1f, 50f)] [Tooltip("The speed in which to rotate the model on swipe")] [SerializeField]
        private float _rotationSpeed = 20f;

        [SerializeField] [Range(0.1f, 20)]
        [Tooltip("The amount of friction to apply on remaining swipe velocity")]
        private float _friction = 1f;

        [SerializeField] [Range(1f, 15)] [Tooltip("How many frames on swipe release to calculate average for velocity")]
        private int _velocityFrameCount = 5;

        private bool _isDragging;
        private Vector3 _previousPosition;
        private float _velocity;
        /// <summary>
        /// Ring buffer of the most recent horizontal drag deltas, written at _frameIndex; its
        /// length is set once in Start from _velocityFrameCount, and TryDrag and TryStopDragging
        /// both walk it by that same count.
        /// </summary>
        private float[] _lastDeltas;
        private int _frameIndex;
        /// <summary>
        /// Sign of the idle spin, +1 or -1; TryDrag sets it from the last drag delta so idle
        /// rotation continues in the swipe's direction.
        /// </summary>
        private float _direction;

        public void Start()
        {
            _lastDeltas = new float[_velocityFrameCount];
            _rotationVector3 = new Vector3(0, _rotationSpeed, 0);
            _direction = 1;
        }

        public void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                TryStartDragging();
            }

            else

            if (Input.GetMouseButtonUp(0))
            {
                TryStopDragging();
            }

            else

            if (!_isDragging)
            {
                // The idle spin is skipped on any frame where the button goes down or up.
                _target.Rotate(_direction * _rotationVector3 * Time.deltaTime);
            }

            // Runs every frame: while dragging it rotates by the mouse delta, otherwise it applies
            // any leftover release velocity on top of the idle spin.
            TryDrag();
        }

        private void TryDrag()
        {
            if (!_isDragging)
            {
                TryHandleVelocity();
                return;
            }

            // Moving the mouse left gives a positive delta; e.g. going from x 300 to 290 gives 10,
            // which with speed 20 and deltaTime 0.02 turns the target 4 degrees.
            float delta = _previousPosition.x - Input.mousePosition.x;
            _previousPosition = Input.mousePosition;
            _direction =  delta> 0 ? 1 : -1 ;
            _target.Rotate(0, delta * _rotationSpeed * Time.deltaTime, 0);

            _lastDeltas[_frameIndex] = delta;
            _frameIndex++;
            if (_frameIndex >= _velocityFrameCount)
            {
                _frameIndex = 0;
            }
        }

        private void TryHandleVelocity()
        {
            if (Mathf.Abs(_velocity) <= 0)
            {
                return;
            }

            // Each frame keeps (1 − friction × deltaTime) of the speed; with friction 1 and
            // deltaTime 0.02 the speed is multiplied by 0.98.
            _velocity -= _velocity * _friction * Time.deltaTime;
            _target.Rotate(0, _velocity * _rotationSpeed * Time.deltaTime, 0);
        }

        private void TryStopDragging()
        {
            _isDragging = false;
            // Sums the buffered deltas and scales them like a frame's rotation; e.g. deltas 10,
            // 12, 8, 0, 0 with speed 20 and deltaTime 0.02 give 30 × 20 × 0.02 = 12. The buffer is
            // then zeroed so an old swipe never feeds the next one.
            _velocity = _lastDeltas.Sum() * _rotationSpeed * Time.deltaTime;

            for (int i = 0; i < _velocityFrameCount; i++)
            {
                _lastDeltas[i] = 0;
            }
        }

        private void TryStartDragging()
        {
            if (EventSystem.current == null)
            {
                return;
            }

            if (EventSystem.current.currentSelectedGameObject == null)
            {
                return;
            }

            // A drag starts only if the EventSystem has already made this GameObject the current
            // selection.
            if (!ReferenceEquals(EventSystem.current.currentSelectedGameObject.gameObject, gameObject))
            {
                return;
            }

            _isDragging = true;
            _previousPosition = Input.mousePosition;
        }
    }
}
