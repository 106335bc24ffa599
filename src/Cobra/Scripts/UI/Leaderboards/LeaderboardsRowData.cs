/*
 * Holds one leaderboard table row: either a divider marker from the bool constructor, or a
 * player's place, nickname, arena and points, with place and local-player flag settable later.
 */
namespace Cobra.Scripts.UI.Leaderboards
{
	public class LeaderboardsRowData
	{
		public LeaderboardsRowData(bool isDivider)
		{
			IsDividerRow = isDivider;
		}

		public LeaderboardsRowData(int takenPlace, string nickname, int arena, int points)
		{
			TakenPlace = takenPlace;
			Nickname = nickname;
			Arena = arena;
			Points = points;
		}

		public bool IsDividerRow { get; private set; }
		public int TakenPlace { get; set; }
		public string Nickname { get; private set; }
		public int Arena { get; private set; }
		public int Points { get; private set; }
		public bool IsLocalPlayer { get; set; }
	}
}
