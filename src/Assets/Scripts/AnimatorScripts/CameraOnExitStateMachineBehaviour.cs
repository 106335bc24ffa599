/*
 * Animator state behaviour that tells the CameraManager singleton a cinematic has ended each time
 * its attached state exits.
 */
using Assets.Scripts.Managers;
using UnityEngine;

namespace Assets.Scripts.AnimatorScripts
{
    public class CameraOnExitStateMachineBehaviour : StateMachineBehaviour
    {
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            MonoSingleton<CameraManager>.instance.OnCinematicStateExit();
        }
    }
}
