/*
 * Moves toward the shared Unit's current position, re-seeking through GoToTarget whenever the
 * seeker is idle; with no unit, any existing path continues.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Assets.Scripts.AI.Behaviors
{
    public class GoToUnit : GoToTarget
    {
        public SharedBaseUnit Unit;

        public override TaskStatus OnUpdate()
        {
            // Checks the shared variable and its value before seeking.
            if (Unit != null && Unit.Value != null && PathSeeker.IsDone())
            {
                SeekTarget(Unit.Value.transform.position);
            }

            return base.OnUpdate();
        }
    }
}
