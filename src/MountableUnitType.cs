/// <summary>
/// Three mountable unit kinds, numbered zero to two by position.
/// </summary>
public enum MountableUnitType
{
	Humvee,
	GatlingTurret,
	Artillery
}
