/*
 * Follows a GameObject by re-seeking its current position whenever the seeker is idle, then moving
 * along the path through GoToTarget.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Assets.Scripts.AI.Behaviors
{
	public class GoToGameObject : GoToTarget
	{
		public SharedGameObject FollowTarget;

		public override TaskStatus OnUpdate()
		{
			if (PathSeeker.IsDone() && FollowTarget.Value != null && FollowTarget.Value.transform != null)
			{
				SeekTarget(FollowTarget.Value.transform.position);
			}
			
			return base.OnUpdate();
		}
	}
}
