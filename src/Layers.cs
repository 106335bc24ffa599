using UnityEngine;

/// <summary>
/// Indices must match the project's layer setup, and user layers start at 8 because Unity reserves
/// 0 to 7. A LayerMask needs 1 &lt;&lt; layer, e.g. Army gives 512.
/// </summary>
public static class Layers
{
	public const int Monster = 8;

	public const int Army = 9;

	public const int MonsterCollision = 10;

	public const int ArmyCollision = 11;

	public const int Walls = 12;

	public const int AirUnits = 13;

	public const int GroundTriggers = 14;

	public const int MountableDetector = 15;

	public const int Vehicles = 16;

	public const int RollingMonster = 17;

	public const int ArmyProjectile = 18;

	public const int Buildings = 19;

	public const int ArmyTraps = 20;

	public const int Blockers = 21;

	public const int Portal = 22;

	public const int BurrowedMonster = 23;

	public const int Minions = 24;

	public const int DefensePoint = 25;

	public const int Shield = 26;

	public const int CityProp = 27;

	public const int Barricade = 29;

	public const int ObjectivePoint = 30;

	/// <summary>
	/// 1 &lt;&lt; Ground sets the sign bit, so that mask is negative as an int.
	/// </summary>
	public const int Ground = 31;

	/// <summary>
	/// The layer a ground unit is on while lifted into the air, the same one air units use.
	/// </summary>
	public const int GROUND_CONTACT_AIR_COLLISION_LAYER = AirUnits;

	/// <summary>
	/// The layer a ground army unit returns to when it lands (only army units are lifted).
	/// </summary>
	public const int GROUND_CONTACT_GROUND_COLLISION_LAYER = Army;

	/// <summary>
	/// What a unit may not stand inside: buildings, defense points, barricades, blockers and walls.
	/// </summary>
	public const int NetworkedValidPositionRayCastMask = Masks.MovementBlockers;
}
