using BehaviorDesigner.Runtime;

namespace Assets.Scripts.AI.Behaviors
{
    /// <summary>
    /// Blackboard variable holding a short, such as an angle.
    /// </summary>
    public class SharedShort : SharedVariable<short>
    {
    }
}
