/*
 * Spins this object's first child around Y at 20 degrees per second.
 */
using UnityEngine;

namespace Assets.Scripts.UI
{
    public class UnitRotator : MonoBehaviour
    {
        private Transform _target;

        private readonly Vector3 _rotationVector3 = new Vector3(0, 20, 0);

        public void Update()
        {
            if (_target == null)
            {
                // The child is looked up on the first frame and rotation begins on the next; this
                // object needs at least one child.
                GetTargetTransform();
                return;
            }
            _target.Rotate(_rotationVector3 * Time.deltaTime);
        }

        private void GetTargetTransform()
        {
            _target = transform.GetChild(0);
        }
    }
}
