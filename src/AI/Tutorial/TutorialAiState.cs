/*
 * Integer codes for the tutorial AI's four states, numbered zero to three.
 */
namespace AI.Tutorial
{
	public static class TutorialAiState
	{
		public const int Idle = 0;

		public const int GoToTarget = 1;

		public const int FollowTarget = 2;

		public const int AttackTarget = 3;
	}
}
