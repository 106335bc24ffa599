/*
 * Plain-text global leaderboard panel that hides itself on Start and then follows top-bar screen
 * changes, showing only on the leaderboard screen. The first Show requests the global leaderboard
 * and displays a loading text. A successful response is kept in _data, so later shows render from
 * it without a new request.
 */
using System.Text;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.UI.MetaTopBar;
using Analytics.Events.Objects;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;
using UnityEngine.UI;

public class GlobalLeaderboards : MonoBehaviour {
	[SerializeField] private Text _leaderboardTemporaryText;

	private GetGlobalLeaderboardsResponse _data;

	public void Start()
	{
		Hide();
		MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeInMetaScreen;
	}

	public void OnChangeInMetaScreen(MetaScreenType metaScreenType, TriggeredByData triggeredByData, ScreenNavigationData navigationData)
	{
		if (metaScreenType == MetaScreenType.LeaderBoard)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);

		// _data stays null after a failed response, so the next Show requests again.
		if (_data == null)
		{
			MetaServerWrapper.GetGlobalLeaderboards(GotLeaderboards);
			_leaderboardTemporaryText.text = "LOADING...";
		}
		else
		{
			DisplayScores();
		}
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	private void GotLeaderboards(Response<GetGlobalLeaderboardsResponse> response)
	{
		if (!response.IsOk)
		{
			_leaderboardTemporaryText.text = "Failed to get data from server";
		}
		else
		{
			_data = response.ResponseData;
			DisplayScores();
		}
	}

	private void DisplayScores()
	{
		var playersText = new StringBuilder();
		// Places count from 1 in list order, so the second player's line reads "#2 name - rank".
		int i = 1;
		foreach (PublicPlayerData player in _data.Leaderboard.Players)
		{
			playersText.AppendFormat("#{0} {1} - {2}\n", i, player.Name, player.Rank);
			i++;
		}

		_leaderboardTemporaryText.text = playersText.ToString();
	}

	protected void OnDestroy()
	{
		if (MonoSingleton<MetaTopBarUIManager>.instance != null)
		{
			MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeInMetaScreen;
		}
	}
}
