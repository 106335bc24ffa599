/*
 * Checks that FloatLessThanConditional succeeds only when its value is strictly below its limit.
 */
using Assets.Scripts.AI.Behaviors;
using BehaviorDesigner.Runtime.Tasks;
using Xunit;

namespace Game.Tests
{
    public class BehaviorTests
    {
        [Fact]
        public void FloatLessThanSucceedsOnlyWhenStrictlyLess()
        {
            var conditional = new FloatLessThanConditional { Value = 1f, LessThanValue = 2f };
            Assert.Equal(TaskStatus.Success, conditional.OnUpdate());

            // A value equal to the limit of 2 is not less, so the task fails.
            conditional.Value.SetValue(2f);
            Assert.Equal(TaskStatus.Failure, conditional.OnUpdate());
        }
    }
}
