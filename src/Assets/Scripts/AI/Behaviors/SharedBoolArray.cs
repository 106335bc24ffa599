using BehaviorDesigner.Runtime;

namespace Assets.Scripts.AI.Behaviors
{
    /// <summary>
    /// Blackboard variable holding one firing flag per ability slot.
    /// </summary>
    public class SharedBoolArray : SharedVariable<bool[]>
    {
    }
}
