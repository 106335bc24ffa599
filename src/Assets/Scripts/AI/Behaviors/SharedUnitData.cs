using System.Collections.Generic;
using BehaviorDesigner.Runtime;

namespace Assets.Scripts.AI.Behaviors
{
    /// <summary>
    /// Blackboard variable holding the units a bot has detected, nearest first.
    /// </summary>
    public class SharedUnitData : SharedVariable<List<UnitData>>
    {
    }
}
