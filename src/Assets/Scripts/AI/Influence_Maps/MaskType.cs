/*
 * Kinds of influence-map mask, numbered 0 to 17 in declaration order; MaskMultiplayer pairs one
 * with a weight, and inserting a member shifts every later number.
 */
using System;

namespace Assets.Scripts.AI.Influence_Maps
{
	public enum MaskType
	{
		Range,
		AerialRange,
		LineOfFire,
		Noise,
		ArmyGroundUnitsRange,
		ArmyUnitsPosition,
		HealthBuildingsPosition,
		DefensePointPosition,
		MonsterPositions,
		Unwalkable,
		RangeOffsetByHpAndX,
		AerialRangeOffsetByHpAndX,
		MonsterPositionsOffsetByHp,
		RangeReversed,
		AerialRangeReversed,
		DistanceOnXAxis,
		HumveePositions,
		CapturePointPosition
	}
}
