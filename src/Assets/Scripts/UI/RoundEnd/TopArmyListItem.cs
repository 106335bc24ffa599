/*
 * Extends the shared round-end list row with a text field; SetRankPosition writes the rank number
 * into it unchanged.
 */
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI.RoundEnd
{
	public class TopArmyListItem : RoundEndListItem
	{
		[Tooltip("Text displays place taken by player")] [SerializeField]
		private TextMeshProUGUI _takenPlaceText;

		public void SetRankPosition(int rankPosition)
		{
			_takenPlaceText.text = rankPosition.ToString();
		}
	}
}
