/*
 * Condition that succeeds while the ability at AbilityIndex is currently active. The ability is
 * looked up once in OnAwake, so changing AbilityIndex afterwards has no effect.
 */
using Assets.Scripts.Abilities;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    public class IsAbilityActive : Conditional
    {
        public SharedInt AbilityIndex;

        private BaseUnit _unit;
        private BaseAbility _ability;

        public override void OnAwake()
        {
            base.OnAwake();
            _unit = GetComponent<BaseUnit>();
            _ability = _unit.GetAbilityByIndex(AbilityIndex.Value);
        }

        public override TaskStatus OnUpdate()
        {
            return !_ability.IsCurrentlyActive ? TaskStatus.Failure : TaskStatus.Success;
        }
    }
}
