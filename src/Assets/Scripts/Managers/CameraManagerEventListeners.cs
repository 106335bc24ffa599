using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine.States;
using StateMachine.Base;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// The game events the camera follows: the local unit's spawn, the round start cinematic and the
    /// winners' cinematic at round over.
    /// </summary>
    public partial class CameraManager
    {
        private void RegisterEventListeners()
        {
            PlayerControllerClient.LocalUnitSpawned += OnLocalUnitSpawned;
            GameRunningState.RoundStartedClient += OnRoundStartedClient;
            BaseRoundOverState.ArmyWon += OnArmyWon;
            BaseRoundOverState.MonstersWon += OnMonstersWon;
        }

        private void ClearEventListeners()
        {
            PlayerControllerClient.LocalUnitSpawned -= OnLocalUnitSpawned;
            GameRunningState.RoundStartedClient -= OnRoundStartedClient;
            BaseRoundOverState.ArmyWon -= OnArmyWon;
            BaseRoundOverState.MonstersWon -= OnMonstersWon;
            if (WelrenexNetworkManager.Instance != null)
            {
                WelrenexNetworkManager.Instance.ServerStarted -= OnServerStarted;
            }
        }
    }
}
