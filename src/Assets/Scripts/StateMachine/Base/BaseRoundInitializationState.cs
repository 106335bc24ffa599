/*
 * Marks the round-initialization phase: concrete states inherit the RoundInitialization type and
 * add their own enter and exit behaviour.
 */
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Base
{
    public abstract class BaseRoundInitializationState : BaseNetworkedGameState
    {
        protected BaseRoundInitializationState()
        {
        }

        /// <summary>
        /// State lookups in the state machine compare against this value to select a subclass
        /// instance.
        /// </summary>
        public override GameStateType GameStateType
        {
            get
            {
                return GameStateType.RoundInitialization;
            }
        }

        private void UNetVersion()
        {
        }

        /// <summary>
        /// No fields of its own are synced; the result is whatever the base class wrote.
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
