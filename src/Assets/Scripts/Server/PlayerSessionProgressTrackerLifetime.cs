using Assets.Scripts.Player.Controller;

namespace Assets.Scripts.Server
{
    /// <summary>
    /// The tracker's lifetime: it follows its player from login until the player disconnects,
    /// and one made to follow rounds also hears each round's end on the server.
    /// </summary>
    public partial class PlayerSessionProgressTracker
    {
        private readonly bool _followsRounds;

        public PlayerSessionProgressTracker(string playerSessionToken, PlayerControllerServer playerController, bool followsRounds)
        {
            _playerSessionToken = playerSessionToken;
            _playerController = playerController;
            _followsRounds = followsRounds;
            if (followsRounds)
            {
                global::StateMachine.Base.BaseRoundOverState.RoundOverServer += OnRoundOver;
            }
            _playerController.Disconnected += OnDisconnected;
        }

        public void Dispose()
        {
            if (_followsRounds)
            {
                global::StateMachine.Base.BaseRoundOverState.RoundOverServer -= OnRoundOver;
            }
            _playerController.Disconnected -= OnDisconnected;
        }
    }
}
