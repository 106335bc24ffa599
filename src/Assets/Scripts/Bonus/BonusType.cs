/*
 * The three bonus kinds an IBonus can carry.
 */
namespace Assets.Scripts.Bonus
{
	public enum BonusType
	{
		Health,
		Score,
		Speed
	}
}
