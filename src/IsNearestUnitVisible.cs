/*
 * Succeeds when the nearest enemy overall is visible. That means there are visible enemies and
 * either none are hidden or the closest visible one is nearer than the closest hidden one.
 */
using Assets.Scripts.AI.Behaviors;
using BehaviorDesigner.Runtime.Tasks;

public class IsNearestUnitVisible : Conditional 
{
    public SharedUnitData UnitData;
    public SharedUnitData HiddenUnitData;

    public override TaskStatus OnUpdate()
    {
        if (UnitData.Value.Count == 0)
        {
            return TaskStatus.Failure;
        }

        if (HiddenUnitData.Value.Count == 0)
        {
            return TaskStatus.Success;
        }

        // Index 0 is the nearest entry because MonsterDetectorAction sorts both lists by distance.
        if (UnitData.Value[0].Distance < HiddenUnitData.Value[0].Distance)
        {
            return TaskStatus.Success;
        }

        return TaskStatus.Failure;
    }
}
