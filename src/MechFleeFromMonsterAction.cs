/*
 * Action that compares the unit's life ratio with EscapeLifePercent and calls FleeFromMonster when
 * the ratio is below it. It returns Success in both cases.
 */
using Assets.Scripts.AI.Behaviors;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class MechFleeFromMonsterAction : Action
{
    public SharedUnitData Data;
    public SharedFloat FleeDistance;
    public SharedFloat EscapeLifePercent;
    public SharedVector2 MovementDirection;
    public SharedInt Rotation;

    private BaseUnit _unit;

    public override void OnAwake()
    {
        base.OnAwake();
        _unit = GetComponent<BaseUnit>();
    }

    public override TaskStatus OnUpdate()
    {
        if (_unit.Damageable.LifeRatio < EscapeLifePercent.Value)
        {
            FleeFromMonster();
            return TaskStatus.Success;
        }

        return TaskStatus.Success;
    }

    
    void FleeFromMonster()
    {
        
    }
}
