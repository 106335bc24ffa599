namespace Assets.Scripts.Abilities
{
	/// <summary>
	/// Receives an argument-free notice when an ability activates.
	/// </summary>
	public interface IAbilityActivityHandler
	{
		void AbilityActivated();
	}
}
