namespace Assets.Scripts.Bonus
{
	/// <summary>
	/// Describes a bonus by its kind and a float amount.
	/// </summary>
	public interface IBonus
	{
		BonusType Type
		{
			get;
		}

		float Amount
		{
			get;
		}
	}
}
