using Assets.Scripts.Networking.V2.Player;
using BehaviorDesigner.Runtime;

namespace Assets.Scripts.AI.Behaviors
{
    /// <summary>
    /// Blackboard variable holding the input command a bot unit is driven by.
    /// </summary>
    public class SharedControllerInput : SharedVariable<PlayerInputCommandInput>
    {
    }
}
