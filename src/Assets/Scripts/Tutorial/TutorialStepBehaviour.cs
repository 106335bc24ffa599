/*
 * Runs one tutorial step as an Animator state. On entry the subclass's step runs as a promise.
 * When it resolves, the animator gets a complete or fail trigger, listeners are detached and the
 * matching exit hook runs. The static Instance points at the step now running, so a step entered
 * later replaces it. Subclass waits resolve only as OnStateUpdate ticks the shared PromiseTimer.
 */
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.Utils;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Tutorial
{
    public abstract class TutorialStepBehaviour : StateMachineBehaviour
    {
        protected enum StepResult
        {
            Success,
            Fail
        }

        public static TutorialStepBehaviour Instance { get; private set; }
        protected Animator Animator { get; private set; }

        private readonly PromiseTimer _promiseTimer = new PromiseTimer();
        
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            Instance = this;
            Animator = animator;
            // The trigger is set before ClearEventsListeners and the exit hook, and Instance is
            // cleared last, so the hooks still run while this step is Instance.
            OnStepEnter().Done(result =>
            {
                Animator.TrySetTrigger(TutorialFlowManager.TutorialStepTriggerAnimatorHashes[
                    result == StepResult.Success
                        ? global::Assets.Scripts.Tutorial.Types.TutorialTriggerType.TutorialStepCompleteTriggerType
                        : global::Assets.Scripts.Tutorial.Types.TutorialTriggerType.TutorialStepFailTriggerType]);
                ClearEventsListeners();            
                if (result == StepResult.Success)
                {
                    OnStepExitSuccess();
                }
                else
                {
                    OnStepExitFailed();
                }
                
                Instance = null;
            });
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Without this tick, promises from WaitFor and WaitForTouch never resolve.
            _promiseTimer.Update(Time.deltaTime);
            OnStepUpdate();
        }

        /// <summary>
        /// Ends the step from outside: it drops listeners and Instance but sets no trigger and
        /// calls neither exit hook.
        /// </summary>
        public void ForceStateExit()
        {
            ClearEventsListeners();
            Instance = null;
        }

        protected abstract IPromise<StepResult> OnStepEnter();
        protected abstract void OnStepExitSuccess();
        protected abstract void OnStepExitFailed();
        protected abstract void OnStepUpdate();
        protected abstract void ClearEventsListeners();

        protected IPromise WaitFor(float duration)
        {
            return _promiseTimer.WaitFor(duration);
        }
        
        protected IPromise WaitForTouch()
        {
            return _promiseTimer.WaitUntil(inputData => Input.GetMouseButtonDown(0));
        }
    }
}
