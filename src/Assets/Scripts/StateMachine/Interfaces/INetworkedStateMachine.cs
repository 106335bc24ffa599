using Assets.Scripts.StateMachine.Base;

namespace Assets.Scripts.StateMachine.Interfaces
{
    /// <summary>
    /// Holds the match's current state and switches it.
    /// </summary>
    public interface INetworkedStateMachine
    {
        BaseNetworkedGameState CurrentGameState { get; }

        void SetState(BaseNetworkedGameState gameState);
    }
}
