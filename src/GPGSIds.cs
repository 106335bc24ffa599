/// <summary>
/// Holds the achievement identifier string for winning as a monster.
/// </summary>
public static class GPGSIds
{
	public const string achievement_win_as_a_monster = "ACHIEVEMENT_ID_PLACEHOLDER";
}
