using Assets.Scripts.Player.Controller;
using StateMachine.Base;

namespace Assets.Scripts.Server
{
    /// <summary>
    /// A tracker starts with no rewards; the one that follows the player's session listens for the end of
    /// each round and for the player's disconnection until it is disposed.
    /// </summary>
    public partial class PlayerSessionProgressTracker
    {
        public PlayerSessionProgressTracker(string playerSessionToken, PlayerControllerServer playerController, bool followsSession)
        {
            _playerSessionToken = playerSessionToken;
            _playerController = playerController;
            Reset();

            if (!followsSession)
            {
                return;
            }

            BaseRoundOverState.RoundOverServer += OnRoundOver;
            _playerController.Disconnected += OnDisconnected;
        }

        public void Dispose()
        {
            BaseRoundOverState.RoundOverServer -= OnRoundOver;
            _playerController.Disconnected -= OnDisconnected;
        }
    }
}
