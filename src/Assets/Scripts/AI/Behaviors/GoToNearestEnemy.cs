/*
 * Seeks the position of the first Units entry whenever the seeker is idle and moves through
 * GoToTarget; with no entries, any existing path continues.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace Assets.Scripts.AI.Behaviors
{
    public class GoToNearestEnemy : GoToTarget
    {
        public SharedUnitData Units;

        public override TaskStatus OnUpdate()
        {
            if (Units.Value.Count > 0 && PathSeeker.IsDone())
            {
                SeekTarget(Units.Value[0].Unit.transform.position);
            }

            return base.OnUpdate();
        }
    }
}
