/*
 * Behavior-tree action that marks one ability for firing when it is off cooldown and the nearest
 * monster or minion is at least MinDistance away. It sets the flag in the shared IsFiring array at
 * AbilityIndex. InputAction sends that flag and ResetFireAction clears it, because this task only
 * ever sets it to true.
 */
using Assets.Scripts.AI.Behaviors;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class ActivateAbilityWhenOutOfRange : Action
{
    public SharedUnitData Data;
    public SharedInt AbilityIndex;
    public SharedBoolArray IsFiring;
    public SharedFloat MinDistance;

    private BaseUnit _unit;

    public override void OnAwake()
    {
        base.OnAwake();
        _unit = GetComponent<BaseUnit>();
    }

    public override TaskStatus OnUpdate()
    {
        // Readiness is read from the ability at AbilityIndex.
        if (!_unit.GetAbilityByIndex(AbilityIndex.Value).Cooldown.IsReady)
        {
            return TaskStatus.Failure;
        }
        var monster = AiTools.GetNearestMonsterOrMinion(transform.position, MonsterSpawnManager.Instance.GetDeadOrAliveMonsters(true));
        if (monster == null)
        {
            return TaskStatus.Failure;
        }
        // Example: with MinDistance 10, a monster exactly 10 units away is far enough and the
        // ability fires, while at 9.9 the task fails.
        if (Vector3.Distance(monster.transform.position, transform.position) >= MinDistance.Value)
        {
            IsFiring.Value[AbilityIndex.Value] = true;
            return TaskStatus.Success;
        }
        return TaskStatus.Failure;
    }
}
