/*
 * Condition that succeeds while the unit's life ratio is strictly below EscapeLifePercent, so with
 * a threshold of 0.3 a ratio of exactly 0.3 fails.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Assets.Scripts.AI.Behaviors
{
    public class IsLifeBelowConditional : Conditional
    {
        public SharedFloat EscapeLifePercent;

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
                return TaskStatus.Success;
            }

            return TaskStatus.Failure;
        }
    }
}
