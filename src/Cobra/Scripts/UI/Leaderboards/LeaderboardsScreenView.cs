using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Cobra.Scripts.UI.Leaderboards
{
	/// <summary>
	/// The leaderboard screen: its tabs, a loader while a table loads, and the table, one text row per entry with
	/// the local player's row highlighted.
	/// </summary>
	public class LeaderboardsScreenView : BaseScreenView
	{
		[Tooltip("Tab of the global leaderboard")] [SerializeField]
		private Button _globalTabButton;

		[Tooltip("Shown while a table loads")] [SerializeField]
		private GameObject _loader;

		[Tooltip("Shown instead of the table during the tutorial")] [SerializeField]
		private GameObject _completeTutorialText;

		[Tooltip("Parent of the table rows")] [SerializeField]
		private Transform _tableContent;

		[Tooltip("Row prefab")] [SerializeField]
		private TextMeshProUGUI _rowPrefab;

		[Tooltip("Colour of the local player's row")] [SerializeField]
		private Color _localPlayerRowColor = Color.yellow;

		private readonly List<TextMeshProUGUI> _rows = new List<TextMeshProUGUI>();

		public event Action<LeaderboardType> TabSwitched;

		public bool IsVisible { get; private set; }

		protected override BaseScreenController InitializeController()
		{
			return new LeaderboardsScreenController(this);
		}

		protected override void InitializeView()
		{
			_globalTabButton.onClick.AddListener(() => TabSwitched.SafeInvoke(LeaderboardType.Global));
		}

		/// <summary>
		/// Shows the screen on the global tab, whose table then loads; during the tutorial only a hint shows.
		/// </summary>
		public void Show(bool isTutorialActive)
		{
			_completeTutorialText.SetActive(isTutorialActive);
			_tableContent.gameObject.SetActive(!isTutorialActive);
			gameObject.SetActive(true);
			IsVisible = true;
			TabSwitched.SafeInvoke(LeaderboardType.Global);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
			IsVisible = false;
		}

		public void SetLoader(bool isLoading)
		{
			_loader.SetActive(isLoading);
		}

		/// <summary>
		/// Empties the rows' texts; the row objects stay for the next table.
		/// </summary>
		public void ClearTable()
		{
			foreach (var row in _rows)
			{
				row.text = string.Empty;
			}
		}

		/// <summary>
		/// Destroys the row objects.
		/// </summary>
		public void ClearTablePrefabs()
		{
			foreach (var row in _rows)
			{
				Destroy(row.gameObject);
			}
			_rows.Clear();
		}

		public void DisplayLeaderboardsTable(LeaderboardsSortedData sortedData)
		{
			foreach (var rowData in sortedData.Rows)
			{
				var row = Instantiate(_rowPrefab, _tableContent, false);
				row.text = rowData.IsDividerRow ? "..." : string.Format("#{0} {1} ({2}) {3}", rowData.TakenPlace, rowData.Nickname, rowData.Arena, rowData.Points);
				if (rowData.IsLocalPlayer)
				{
					row.color = _localPlayerRowColor;
				}
				_rows.Add(row);
			}
		}
	}
}
