/*
 * Each time the attached animator state is entered, this behaviour flips the SwipeSideToggle bool
 * parameter, so consecutive swipes alternate sides.
 */
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.AnimatorScripts
{
    public class OnBruiserSwipeEnterStateMachineBehaviour : StateMachineBehaviour
    {
        /// <summary>
        /// The hash is looked up once per instance from the shared parameter-name table.
        /// </summary>
        private int _swipeSideToggleBoolHash = AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.SwipeSideToggle];

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            bool currentValue = animator.GetBool(_swipeSideToggleBoolHash);
            animator.TrySetBool(_swipeSideToggleBoolHash, !currentValue);
        }
    }
}
