/*
 * Bundles end-of-round results: top scores, the local player's score and rank, winners, rewards
 * and timings.
 */
using Assets.Scripts.Server;

namespace Assets.Scripts.Data
{
	/// <summary>
	/// Copying this struct copies the array references, so the copies share the same arrays.
	/// </summary>
	public struct RoundOverData
	{
		public PlayerScoreData[] TopMonstersData;

		public string[] TopMonsterPlayerIds;

		public PlayerScoreData[] TopArmyData;

		public PlayerScoreData LocalData;

		public float TimeToNextRound;

		public int LocalPlayerRankPosition;

		public bool DidMonstersWin;

		public Reward GainedRewards;

		public float DelayScoreScreen;

		public bool DidMyTeamWin;
	}
}
