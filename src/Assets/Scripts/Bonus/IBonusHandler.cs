namespace Assets.Scripts.Bonus
{
	/// <summary>
	/// Takes an IBonus to activate; each implementer decides the effect.
	/// </summary>
	public interface IBonusHandler
	{
		void ActivateBonus(IBonus bonus);
	}
}
