using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Networking.Meta.Objects;

namespace Cobra.Scripts.UI.Leaderboards
{
	/// <summary>
	/// The leaderboard table in display order: the top players from first place, then, when the local player is
	/// not among them, a divider and the players just above the local player, the local player at their
	/// position, and the players just below.
	/// </summary>
	public class LeaderboardsSortedData
	{
		public LeaderboardsSortedData(PublicPlayerData[] topPlayers, PublicPlayerData[] topRelativePlayers,
			PublicPlayerData[] bottomRelativePlayers, PublicPlayerData me, int myPosition)
		{
			topPlayers = topPlayers ?? new PublicPlayerData[0];
			Rows = new List<LeaderboardsRowData>();
			AddRows(topPlayers, 1, me);

			if (myPosition <= topPlayers.Length)
			{
				return;
			}

			topRelativePlayers = topRelativePlayers ?? new PublicPlayerData[0];
			Rows.Add(new LeaderboardsRowData(true));
			AddRows(topRelativePlayers, myPosition - topRelativePlayers.Length, me);
			AddRows(new[] { me }, myPosition, me);
			AddRows(bottomRelativePlayers ?? new PublicPlayerData[0], myPosition + 1, me);
		}

		public List<LeaderboardsRowData> Rows { get; private set; }

		private void AddRows(IEnumerable<PublicPlayerData> players, int firstPlace, PublicPlayerData me)
		{
			Rows.AddRange(players.Select((player, index) => new LeaderboardsRowData(firstPlace + index, player.Name, player.Arena, player.Rank)
			{
				IsLocalPlayer = player.PublicId == me.PublicId
			}));
		}
	}
}
