/*
 * Approaches the first defense point and stops at a spot 15 units from it on the unit's side.
 */
using Assets.Scripts.AI;
using Assets.Scripts.Managers;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class GoToDefensePoint : GoToTarget
{
	private const float distanceFromTarget = 15.0f;
		
	public override TaskStatus OnUpdate()
	{
		if (PathSeeker.IsDone() && BuildingManager.Instance.DefensePoints.Count > 0)
		{
			var target = BuildingManager.Instance.DefensePoints[0].transform.position; 
			// Example: a defense point at (0,0,0) and a unit at (30,0,40) give a target of
			// (9,0,12).
			target += (transform.position - target).normalized * distanceFromTarget;
			
			SeekTarget(target);
		}
		return base.OnUpdate();
	}
}
