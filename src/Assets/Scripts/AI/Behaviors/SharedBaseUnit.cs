using BehaviorDesigner.Runtime;

namespace Assets.Scripts.AI.Behaviors
{
    /// <summary>
    /// Blackboard variable holding a unit.
    /// </summary>
    public class SharedBaseUnit : SharedVariable<BaseUnit>
    {
    }
}
