/*
 * OnUpdate returns Failure on every tick, whatever the shared flee and movement variables hold.
 */
using Assets.Scripts.AI.Behaviors;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class FleeFromMonsterAction : Action
{
    public SharedUnitData Data;
    public SharedFloat FleeDistance;
    public SharedVector2 MovementDirection;
    public SharedInt Rotation;
    public SharedFloat StandDistance;

    public override TaskStatus OnUpdate()
    {
        return TaskStatus.Failure;
    }
}
