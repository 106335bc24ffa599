/*
 * Holds one current game state and switches between states, calling the old state's exit and the
 * new state's enter. It syncs nothing over the network itself.
 */
using Assets.Scripts.StateMachine.Interfaces;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Base
{
    public abstract class NetworkedStateMachine : NetworkBehaviour, INetworkedStateMachine
    {
        public BaseNetworkedGameState CurrentGameState
        {
            get;
            private set;
        }
        protected NetworkedStateMachine()
        {
        }

        /// <summary>
        /// CurrentGameState is replaced before the old state's OnExit runs, so code inside OnExit
        /// already sees the new state. Null is allowed on either side: SetState(null) exits the
        /// current state and leaves none. Passing the current state exits and then re-enters it.
        /// </summary>
        public void SetState(BaseNetworkedGameState gameState)
        {
            BaseNetworkedGameState currentGameState = CurrentGameState;
            CurrentGameState = gameState;
            if (currentGameState != null)
            {
                currentGameState.OnExit();
            }
            if (CurrentGameState != null)
            {
                CurrentGameState.OnEnter();
            }
        }

        private void UNetVersion()
        {
        }

        /// <summary>
        /// Writes nothing and always reports not dirty.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flag = false;
            return flag;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }

    }


}
