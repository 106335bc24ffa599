/// <summary>
/// Physics layer masks used for collision and raycast queries.
/// </summary>
public class Masks
{
	#region Single layers

	/// <summary>
	/// Each single mask is one bit, 1 &lt;&lt; n for physics layer n, so Monster selects only layer
	/// 8.
	/// </summary>
	public const int Monster = 1 << 8;
	public const int Army = 1 << 9;
	public const int AirUnits = 1 << 13;
	public const int Walls = 1 << 12;
	public const int ArmyTraps = 1 << 20;
	public const int GroundTriggers = 1 << 14;
	public const int ArmyCollision = 1 << 11;
	public const int MonsterCollision = 1 << 10;
	public const int RollingMonster = 1 << 17;
	public const int Buildings = 1 << 19;
	public const int Blockers = 1 << 21;
	public const int Portal = 1 << 22;
	public const int Minion = 1 << 24;
	public const int DefensePoint = 1 << 25;
	public const int Vehicles = 1 << 16;
	public const int Shield = 1 << 26;
	public const int CityProp = 1 << 27;
	/// <summary>
	/// 1 &lt;&lt; 31 sets the sign bit, so Ground is int.MinValue as a negative int, yet it still
	/// combines correctly with bitwise OR and AND.
	/// </summary>
	public const int Ground = 1 << 31;
	public const int Barricade = 1 << 29;
	public const int ObjectivePoint = 1 << 30;

	#endregion

	#region Combined masks

	/// <summary>
	/// Combined masks OR the single-layer bits, so a layer reached twice, both directly and through
	/// another mask, adds nothing.
	/// </summary>
	public const int None = 0;
	public const int AllBuildings = Buildings | DefensePoint | Barricade;
	public const int GroundArmyUnits = Vehicles | Army;
	public const int AllArmy = Vehicles | AirUnits | Army;
	public const int ArmyInteractibles = ArmyCollision | Monster;
	public const int BulletCollisions = AllBuildings | Minion | RollingMonster | Monster;
	/// <summary>
	/// This mask equals AllBuildings alone, so Minion and RollingMonster are absent as well as
	/// Monster.
	/// </summary>
	public const int BulletCollisionsWithoutMonsters = AllBuildings;
	public const int MonsterAttacks = AllBuildings | Shield | Portal | ArmyTraps | AllArmy;
	public const int SpawnCollisionCheck = AllBuildings | Minion | Blockers | RollingMonster | Vehicles | GroundTriggers | AirUnits | Walls | ArmyCollision | Army | Monster;
	/// <summary>
	/// Compared with SpawnCollisionCheck, this mask adds Portal and drops Vehicles, AirUnits and
	/// Army.
	/// </summary>
	public const int ArmySpawnCollisionCheck = AllBuildings | Minion | Portal | Blockers | RollingMonster | GroundTriggers | Walls | ArmyCollision | Monster;
	/// <summary>
	/// Players is declared further down, and const fields may refer to each other in any order, so
	/// this mask also covers Vehicles, AirUnits, Army and Monster.
	/// </summary>
	public const int Damageables = AllBuildings | Shield | Portal | ArmyTraps | RollingMonster | Players;
	public const int TriggerColliders = GroundTriggers;
	public const int TrapDamageables = Minion | ArmyTraps | Monster;
	public const int Players = AllArmy | Monster;
	/// <summary>
	/// This expands to Buildings, DefensePoint, Barricade, Blockers and Walls.
	/// </summary>
	public const int MovementBlockers = AllBuildings | MonsterPermanentBlockers;
	public const int DamageableMovementBlockers = AllBuildings | Walls;
	public const int MonsterPermanentBlockers = Blockers | Walls;
	public const int ArmyEnemies = Minion | Monster;
	/// <summary>
	/// Same as MonsterAttacks but with Buildings in place of AllBuildings, so DefensePoint and
	/// Barricade are left out.
	/// </summary>
	public const int MonsterAttacksWithoutSpecialBuildings = Shield | Portal | ArmyTraps | Buildings | AllArmy;
	public const int MonsterPassable = Damageables | MonsterCollision;
	public const int NonBlockingObjects = ObjectivePoint | CityProp | Army | Monster;
	public const int CapturePointObjects = Army | Monster;

	#endregion
}
