/*
 * Moves toward the shared Target vector through GoToTarget, re-seeking whenever the seeker is
 * idle.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Assets.Scripts.AI.Behaviors
{
    public class GoToSetTarget : GoToTarget
    {
        public SharedVector3 Target;
        public SharedBool TargetReset;

        public override TaskStatus OnUpdate()
        {
            if (TargetReset.Value)
            {
                TargetReset.SetValue(false);
                // Clearing Path makes this tick take GoToTarget's no-path branch unless a new path
                // has already arrived.
                Path = null;
            }

            if (PathSeeker.IsDone())
            {
                SeekTarget(Target.Value);
            }

            return base.OnUpdate();
        }
    }
}
