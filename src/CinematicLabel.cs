/// <summary>
/// Cinematic labels, with None at zero and five named labels valued 1 to 5.
/// </summary>
public enum CinematicLabel
{
	None,
	FollowTransform,
	DefensePointDestructionStart,
	DefensePointDestructionEnd,
	SpectateSpawnArea,
	SpectateMonsterSpawn
}
