/*
 * Unity component that, once started, periodically finds the nearest monster to its own position
 * and reports that distance through an event. Each sample measures against every monster that the
 * spawn manager returns. No event fires when there are no subscribers or no monsters.
 */
using System;
using UnityEngine;

public class MonsterDistanceChecker : MonoBehaviour
{
	public event Action<float> MonsterDistanceSampled;
	
	public void StartChecking(float interval)
	{
		// Unity looks up the method by the string name, so renaming CheckDistance silently stops
		// sampling, and each extra call adds another repeating schedule.
		InvokeRepeating("CheckDistance", interval, interval);
	}

	void CheckDistance()
	{
		// Skips the monster scan entirely while no one listens.
		if (MonsterDistanceSampled == null)
		{
			return;
		}

		var position = transform.position;
		var closestDistance = Mathf.Infinity;

		var possibleUnitsToShow = MonsterSpawnManager.Instance.GetDeadOrAliveMonsters(true);

		foreach (var zombie in possibleUnitsToShow)
		{
			var distance = Vector3.Distance(position, zombie.transform.position);

			if (distance < closestDistance)
			{
				closestDistance = distance;
			}
		}

		// The distance stays infinite only when no monster was returned, and in that case nothing
		// is reported.
		if (closestDistance == Mathf.Infinity)
		{
			return;
		}

		MonsterDistanceSampled.SafeInvoke(closestDistance);
	}

	void OnDestroy()
	{
		// Dropping subscribers keeps this destroyed component from holding references to
		// listeners.
		MonsterDistanceSampled = null;
	}
}
