using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace AI.Tutorial
{
	/// <summary>
	/// Runs while the tree's State (set by TutorialAI) is the given TutorialAiState and fails once it is
	/// another, so that beside a state's task in a Parallel it ends that task when the tutorial moves on.
	/// </summary>
	public class IsTutorialAiState : Conditional
	{
		public SharedInt State;
		public int ExpectedState;

		public override TaskStatus OnUpdate()
		{
			return State.Value == ExpectedState ? TaskStatus.Running : TaskStatus.Failure;
		}
	}
}
