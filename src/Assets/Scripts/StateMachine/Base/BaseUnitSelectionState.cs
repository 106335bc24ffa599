/*
 * Marks the unit-selection phase: subclasses inherit the UnitSelection type and supply the phase's
 * behaviour.
 */
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Base
{
    public abstract class BaseUnitSelectionState : BaseNetworkedGameState
    {
        protected BaseUnitSelectionState()
        {
        }

        /// <summary>
        /// The state machine matches requests for UnitSelection against this value when it picks a
        /// state.
        /// </summary>
        public override GameStateType GameStateType
        {
            get
            {
                return GameStateType.UnitSelection;
            }
        }
        private void UNetVersion()
        {
        }

        /// <summary>
        /// No synced fields here, so only the base class decides whether anything was written.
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
