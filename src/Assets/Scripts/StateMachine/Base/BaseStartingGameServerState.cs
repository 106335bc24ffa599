/*
 * Marks the server start-up phase; StartGameServer in the state machine looks for a state
 * reporting StartingGameServer as its first state.
 */
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Base
{
    public abstract class BaseStartingGameServerState : BaseNetworkedGameState
    {
        protected BaseStartingGameServerState()
        {
        }

        /// <summary>
        /// Must stay StartingGameServer, or StartGameServer logs an error and enters no state.
        /// </summary>
        public override GameStateType GameStateType
        {
            get
            {
                return GameStateType.StartingGameServer;
            }
        }

        private void UNetVersion()
        {
        }

        /// <summary>
        /// Contributes no synced data; returns the base class result unchanged.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flag = false;
            bool flag2 = base.OnSerialize(writer, forceAll);
            return flag || flag2;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
    }

}
