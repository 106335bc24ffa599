/// <summary>
/// Eight level element kinds, numbered zero to seven in declaration order.
/// </summary>
public enum ElementType
{
	Building,
	Defense,
	Monster,
	BonusScore,
	BonusHealth,
	Blocker,
	MechPowerup,
	GatlingTurret
}
