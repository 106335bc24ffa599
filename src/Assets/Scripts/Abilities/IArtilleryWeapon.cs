namespace Assets.Scripts.Abilities
{
	/// <summary>
	/// Exposes a read-only artillery crosshair for a weapon.
	/// </summary>
	public interface IArtilleryWeapon
	{
		ArtilleryCrosshair ArtilleryCrosshair
		{
			get;
		}
	}
}
