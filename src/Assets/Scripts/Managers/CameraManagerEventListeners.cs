using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Spectating;
using Assets.Scripts.StateMachine.States;
using StateMachine.Base;
using UnityEngine;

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
            SpectatingManager.StartSpectating += OnStartSpectating;
        }

        private void ClearEventListeners()
        {
            PlayerControllerClient.LocalUnitSpawned -= OnLocalUnitSpawned;
            GameRunningState.RoundStartedClient -= OnRoundStartedClient;
            BaseRoundOverState.ArmyWon -= OnArmyWon;
            BaseRoundOverState.MonstersWon -= OnMonstersWon;
            SpectatingManager.StartSpectating -= OnStartSpectating;
            if (WelrenexNetworkManager.Instance != null)
            {
                WelrenexNetworkManager.Instance.ServerStarted -= OnServerStarted;
            }
        }

        /// <summary>
        /// A dead player's camera follows what is spectated: a unit the way the local unit is
        /// followed, anything else (the defense point) as a plain target.
        /// </summary>
        private void OnStartSpectating(GameObject spectatedGameObject)
        {
            BaseUnit spectatedUnit = spectatedGameObject.GetComponent<BaseUnit>();
            if (spectatedUnit != null)
            {
                SetFollowTarget(spectatedUnit);
                return;
            }

            SetFollowTarget(spectatedGameObject.transform, _currentCinematicLabel);
        }
    }
}
