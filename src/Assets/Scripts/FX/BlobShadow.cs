using UnityEngine;

namespace Assets.Scripts.FX
{
    /// <summary>
    /// A blobby shadow that follows a target's x and z coordinates
    /// </summary>
    public class BlobShadow : MonoBehaviour
    {
        /// <summary>
        /// The target to follow
        /// </summary>
        private Transform _targetTransform;

        /// <summary>
        /// Public function to start the blob shadow following its target
        /// </summary>
        /// <param name="targetTransform"> The target.</param>
        public void Follow(Transform targetTransform)
        {
            _targetTransform = targetTransform;
            enabled = true;
        }

        /// <summary>
        /// Each frame update the shadow's position
        /// </summary>
        private void Update()
        {
            if (_targetTransform == null)
            {
                // Once the target is destroyed the shadow stops updating until Follow is called
                // again.
                enabled = false;
                return;
            }

            var position = _targetTransform.position;
            // The shadow keeps its own height and only follows the target's X and Z.
            position.y = transform.position.y;

            transform.position = position;
        }
    }
}
