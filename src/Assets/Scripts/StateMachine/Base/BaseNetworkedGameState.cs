using Assets.Scripts.Types;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Base
{
    /// <summary>
    /// One state of the match. Entering or leaving it runs the server side where a server is
    /// active and the client side where a client is, both on a host.
    /// </summary>
    public abstract class BaseNetworkedGameState : NetworkBehaviour
    {
        public abstract GameStateType GameStateType { get; }

        public void OnEnter()
        {
            if (NetworkServer.active)
            {
                OnServerEnter();
            }

            // On a host the server side may already have moved the machine on to the next state.
            if (NetworkClient.active && CobraStateMachine.Instance.CurrentGameState == this)
            {
                OnClientEnter();
            }
        }

        public void OnExit()
        {
            if (NetworkServer.active)
            {
                OnServerExit();
            }

            if (NetworkClient.active)
            {
                OnClientExit();
            }
        }

        protected abstract void OnServerEnter();

        protected abstract void OnServerExit();

        protected abstract void OnClientEnter();

        protected abstract void OnClientExit();
    }
}
