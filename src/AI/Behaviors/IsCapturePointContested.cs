/*
 * Behavior-tree condition that succeeds only when this unit is inside a capture point that is not
 * yet captured and that point also reports an army inside it.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace AI.Behaviors
{
    public class IsCapturePointContested : IsInCapturePoint
    {
        public override TaskStatus OnUpdate()
        {
            var capturePoint = InCapturePoint();

            if (capturePoint == null)
            {
                return TaskStatus.Failure;
            }

            return capturePoint.IsArmyInPoint() ? TaskStatus.Success : TaskStatus.Failure;
        }
    }
}
