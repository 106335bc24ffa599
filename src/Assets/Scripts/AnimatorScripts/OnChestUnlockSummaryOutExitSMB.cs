/*
 * Raises the parameterless OnStateExitAction event each time the animator state this behaviour is
 * attached to exits.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.AnimatorScripts
{
    public class OnChestUnlockSummaryOutExitSMB : StateMachineBehaviour
    {
        public event Action OnStateExitAction;

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            OnStateExitAction.SafeInvoke();
        }
    }
}
