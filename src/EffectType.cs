/*
 * Visual effect kinds, with -1 meaning none; explicit values leave 5 unused and restart numbering
 * at 25 after TimedBomb at 24.
 */
using UnityEngine;

public enum EffectType
{
	None = -1,
	Explosion,
	CoinIndication,
	BuildingDestruction,
	Debris,
	SpawnArrow,
	/// <summary>
	/// The explicit 6 leaves no member valued 5.
	/// </summary>
	SlowArea = 6,
	TeleportSparks,
	BuffBeam,
	PlasmaBallExplosion,
	BuildingDestructionPrediction,
	ArtilleryExplosion,
	PersonalShield,
	DefensePointDestructionPrediction,
	DefensePointDestruction,
	BurrowEnter,
	BurrowExit,
	MonsterSpawn,
	Icicles,
	PersonalShieldZone,
	ElectricShock,
	PavementExplosion,
	MechanicalExplosion,
	Cocoon,
	TimedBomb,
	/// <summary>
	/// Shares value 9 with PlasmaBallExplosion, so the two compare equal and one switch cannot hold
	/// cases for both.
	/// </summary>
	DestroyInstant = 9,
	HumanBlinkStart = 25,
	HumanBlinkEnd,
	MechShield,
	SmokeBombCloud,
	BarrageClusterExplosion,
	CryoExplosion,
	RocketExplosion,
	AutoTurretExplosion,
	BuildingExplosion,
	BuildingSmoke,
	DefenseExplosion,
	DefenseUpsideDown,
	PersonalShieldMech,
	PersonalShieldMonster
}
