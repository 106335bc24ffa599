/*
 * Turns the unit toward the nearest detected enemy. It stays Running while turning, succeeds once
 * RotateTowards reports it is facing the enemy, and fails when there is no enemy or the enemy's
 * unit object is gone.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace Assets.Scripts.AI.Behaviors
{
    public class RotateTowardsEnemy : RotateTowardsPosition
    {
        public SharedUnitData UnitData;

        public override TaskStatus OnUpdate()
        {
            var target = AiTools.FindNearestEnemy(UnitData.Value);

            if (target == null || !target.Unit)
            {
                return TaskStatus.Failure;
            }

            if (RotateTowards(target.Unit.transform.position))
            {
                return TaskStatus.Success;
            }
            return TaskStatus.Running;
        }
    }
}
