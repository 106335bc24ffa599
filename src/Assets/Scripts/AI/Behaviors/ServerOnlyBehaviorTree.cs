using Assets.Scripts.Networking;
using BehaviorDesigner.Runtime;

namespace Assets.Scripts.AI.Behaviors
{
    /// <summary>
    /// A behaviour tree that only the server runs; on clients it never starts by itself.
    /// </summary>
    public class ServerOnlyBehaviorTree : BehaviorTree
    {
        private void Start()
        {
            if (WelrenexNetworkManager.IsServer)
            {
                EnableBehavior();
            }
        }
    }
}
