/*
 * Gives spawn positions by unit type, from a center or an optional point.
 */
using Assets.Scripts.Units;
using UnityEngine;

public interface IUnitSpawnManager
{
	Vector3 GetSpawnCenterPosition(UnitType unitType);

	Vector3 GetSpawnPosition(UnitType unitType, Vector3? predefinedPosition);
}
