using System;
using UnityEngine;

namespace Assets.Scripts.AnimatorScripts
{
    /// <summary>
    /// Represents a state machine behaviour which raises a C# event upon exiting the state
    /// </summary>
    public class OnExitStateMachineBehaviour : StateMachineBehaviour
    {
        public event Action<string> OnStateExitAction;

        /// <summary>
        /// The event name
        /// </summary>
        [Tooltip("The string passed with the on exit event")]
        [SerializeField]
        private string _eventName = string.Empty;

        /// <summary>
        /// Callback for when state has exited (StateMachineBehaviour event)
        /// </summary>
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Passes the configured name so one listener can tell several exiting states apart.
            OnStateExitAction.SafeInvoke(_eventName);
        }
    }
}
