namespace Assets.Scripts.Utils.FSM
{
    using UnityEngine;

    public abstract class State<TAgent, TBehavior> where TAgent : MonoBehaviour
    {
        protected StateMachine<TAgent, TBehavior> Owner;

        protected State()
        {

        }

        /// <summary>
        /// Owner is set only by SetOwningStateMachine, so reading Agent before the state is
        /// registered or made global throws a null reference.
        /// </summary>
        protected TAgent Agent { get { return Owner.Agent; } }

        public void SetOwningStateMachine(StateMachine<TAgent, TBehavior> owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Executes every update while the state is active.
        /// </summary>
        public virtual void Update()
        {
        }

        /// <summary>
        /// Executes when the state is being entered.
        /// </summary>
        public virtual void Enter()
        {

        }

        /// <summary>
        /// Executes when the state is being exited.
        /// </summary>
        public virtual void Exit()
        {

        }
    }
}
