/*
 * Places and scales an arrow child; the object destroys itself in Awake when no arrow transform is
 * assigned.
 */
using UnityEngine;

namespace Assets.Scripts.UI
{
    public class ArrowIndicatorUi : MonoBehaviour
    {
        [SerializeField]
        private Transform _arrowTransform;

        private void Awake()
        {
            if (_arrowTransform == null)
            {
                Destroy(gameObject);
            }
        }

        public void Setup(Vector3 localScale, float zPositionOffset)
        {
            _arrowTransform.transform.localScale = localScale;
            // Only the z offset is set; x and y are reset to zero.
            _arrowTransform.transform.localPosition = new Vector3(0, 0, zPositionOffset);
        }
    }
}
