/*
 * Condition that succeeds while this monster is burrowed. The BaseMonster component is fetched
 * once at wake and read on every tick.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace Assets.Scripts.AI.Behaviors
{
    public class IsBurrowedConditional : Conditional
    {
        private BaseMonster _unit;

        public override void OnAwake()
        {
            _unit = GetComponent<BaseMonster>();
        }

        public override TaskStatus OnUpdate()
        {
            return _unit.IsBurrowed ? TaskStatus.Success : TaskStatus.Failure;
        }
    }
}
