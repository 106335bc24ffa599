/*
 * Shows or hides the leaderboard view as the meta top bar switches screens, and on each tab switch
 * clears the table, turns the loader on and requests that tab's data from the meta server. When
 * the global response arrives, and only if the view is still visible and the call succeeded, it is
 * combined with the local player's public data and server-reported position into
 * LeaderboardsSortedData. The view then draws that data and the loader turns off. TabSwitched is
 * hooked on awake and the screen-change event on start, and both are released on destroy.
 */
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Tutorial;
using Assets.Scripts.UI.MetaTopBar;
using MideRel.ServerComms.GameServerComms;

namespace Cobra.Scripts.UI.Leaderboards
{
	public class LeaderboardsScreenController : BaseScreenController
	{
		private LeaderboardsScreenView View { get; set; }


		public LeaderboardsScreenController(LeaderboardsScreenView view) : base(view)
		{
			View = view;
		}


		protected override void OnViewAwoke()
		{
			base.OnViewAwoke();
			// Removing the handler before adding it keeps it from being attached twice if awake
			// runs again; the same pattern guards the top bar event below.
			View.TabSwitched -= OnViewTabSwitched;
			View.TabSwitched += OnViewTabSwitched;
		}

		protected override void OnViewStarted()
		{
			base.OnViewStarted();
			// The view starts hidden and only appears once the top bar reports the leaderboard
			// screen.
			View.Hide();
			MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeMetaScreen;
			MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeMetaScreen;
		}

		protected override void OnViewDestroyed()
		{
			base.OnViewDestroyed();

			if (View != null)
			{
				View.TabSwitched -= OnViewTabSwitched;
			}
			if (MonoSingleton<MetaTopBarUIManager>.instance != null)
			{
				MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeMetaScreen;
			}
		}


		private void OnChangeMetaScreen(MetaScreenType metaScreenType, Analytics.Events.Objects.TriggeredByData triggeredByData, ScreenNavigationData navigationData)
		{
			if (metaScreenType == MetaScreenType.LeaderBoard)
			{
				View.Show(TutorialFlowManager.IsTutorialActive);
			}
			else
			{
				View.Hide();
			}
		}


		private void OnViewTabSwitched(LeaderboardType leaderboardType)
		{
			View.ClearTable();
			View.ClearTablePrefabs();
			// Only the Global type sends a request; any other tab type leaves the table empty with
			// the loader showing.
			View.SetLoader(true);

			switch (leaderboardType)
			{
				case LeaderboardType.Global:
					MetaServerWrapper.GetGlobalLeaderboards(RequestGlobalLeaderboards);
					break;
			}
		}

		private void RequestGlobalLeaderboards(Response<GetGlobalLeaderboardsResponse> globalLeaderboardsResponse)
		{
			// A response that lands after the view was hidden is dropped. On a failed response the
			// loader also stays on and the table stays empty.
			if (!View.IsVisible) return;
			if (!globalLeaderboardsResponse.IsOk)
			{
				UnityEngine.Debug.LogError("Can't fetch leaderboards");
				return;
			}

			PublicPlayerData me;
			{
				// The local player's entry comes from client-side meta state, not from the
				// response.
				me = new PublicPlayerData
				{
					Name = PlayerMetaStateClientManager.PlayerName,
					PublicId = PlayerMetaStateClientManager.PublicId,
					Rank = PlayerMetaStateClientManager.PlayerRank,
					Arena = PlayerMetaStateClientManager.Arena
				};
			}

			GetGlobalLeaderboardsResponse leaderboards = globalLeaderboardsResponse.ResponseData;

			PublicPlayerData[] topPlayers = leaderboards.Leaderboard.Players;
			PublicPlayerData[] topRelativePlayers = leaderboards.Leaderboard.TopRelativePlayers;
			PublicPlayerData[] bottomRelativePlayers = leaderboards.Leaderboard.BottomRelativePlayers;

			var sortedData = new LeaderboardsSortedData(topPlayers, topRelativePlayers, bottomRelativePlayers, me, leaderboards.PlayerPosition);

			View.DisplayLeaderboardsTable(sortedData);
			View.SetLoader(false);
		}
	}
}
