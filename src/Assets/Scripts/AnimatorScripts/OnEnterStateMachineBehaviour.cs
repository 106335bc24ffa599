using System;
using UnityEngine;

namespace Assets.Scripts.AnimatorScripts
{
    public class OnEnterStateMachineBehaviour : StateMachineBehaviour
    {
        public event Action<string> OnStateEnterAction;

        /// <summary>
        /// The event name
        /// </summary>
        [Tooltip("The string passed with the on enter event")]
        [SerializeField]
        private string _eventName = string.Empty;

        /// <summary>
        /// Callback for when state is entered (StateMachineBehaviour event)
        /// </summary>
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Passes the configured name so one listener can tell several states apart.
            OnStateEnterAction.SafeInvoke(_eventName);
        }
    }
}
