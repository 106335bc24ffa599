/// <summary>
/// Enter, leave and eject button kinds for mountable units.
/// </summary>
public enum MountableUnitButtonType
	{
		Enter,
		Leave,
		Eject
	}
