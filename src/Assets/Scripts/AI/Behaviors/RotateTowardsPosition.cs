using Assets.Scripts.Utils;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    /// <summary>
    /// Base for bot actions that turn the unit: the rotation asked for goes to the shared Rotation
    /// that the input action sends.
    /// </summary>
    public class RotateTowardsPosition : Action
    {
        /// <summary>
        /// Degrees within which the unit counts as facing its target.
        /// </summary>
        private const float FacingTolerance = 5f;

        public SharedShort Rotation;

        /// <summary>
        /// Asks for the rotation facing the target on the ground plane; true once the unit faces it.
        /// </summary>
        protected bool RotateTowards(Vector3 target)
        {
            var direction = target - transform.position;
            direction.y = 0f;
            if (direction.sqrMagnitude == 0f)
            {
                return true;
            }

            short angle = direction.AsShortAngle();
            Rotation.SetValue(angle);
            return Mathf.Abs(Mathf.DeltaAngle(transform.eulerAngles.y, angle)) <= FacingTolerance;
        }
    }
}
