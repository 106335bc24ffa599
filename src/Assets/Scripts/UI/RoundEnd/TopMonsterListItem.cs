/*
 * Reuses the shared round-end list row unchanged as the separate row type for the monster list.
 */
namespace Assets.Scripts.UI.RoundEnd
{
	public class TopMonsterListItem : RoundEndListItem
	{
	}
}
