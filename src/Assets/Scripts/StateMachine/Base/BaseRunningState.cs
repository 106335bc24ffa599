/*
 * Marks the running phase of a round: subclasses inherit the Running type so the state machine can
 * find them.
 */
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Base
{
    public abstract class BaseRunningState : BaseNetworkedGameState
    {
        protected BaseRunningState()
        {
        }

        /// <summary>
        /// Fixed at Running; SetGlobalState selects the first listed state whose type matches this.
        /// </summary>
        public override GameStateType GameStateType
        {
            get
            {
                return GameStateType.Running;
            }
        }

        private void UNetVersion()
        {
        }

        /// <summary>
        /// Serializes nothing of its own and passes the base class's dirty result straight through.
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
