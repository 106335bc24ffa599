namespace Cobra.Scripts.UI.Leaderboards
{
	/// <summary>
	/// The leaderboard tabs.
	/// </summary>
	public enum LeaderboardType
	{
		Global
	}
}
