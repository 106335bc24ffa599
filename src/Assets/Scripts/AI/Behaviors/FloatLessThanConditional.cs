/*
 * Succeeds when Value is strictly less than LessThanValue; equal values, or a NaN on either side,
 * fail.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Assets.Scripts.AI.Behaviors
{
    public class FloatLessThanConditional : Conditional
    {
        public SharedFloat Value, LessThanValue;
        
        public override TaskStatus OnUpdate()
        {
            return Value.Value < LessThanValue.Value ? TaskStatus.Success : TaskStatus.Failure;
        }
    }
}
