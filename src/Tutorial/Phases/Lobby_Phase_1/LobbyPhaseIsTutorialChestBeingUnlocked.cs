/*
 * Checks once, on entry, whether the target tutorial chest is being unlocked, and resolves at once
 * with Success if it is and Fail if not. It has no exit actions and no listeners.
 */
using Assets.Scripts.Tutorial;
using RSG;

namespace Tutorial.Phases.Lobby_Phase_1
{
    public class LobbyPhaseIsTutorialChestBeingUnlocked : TutorialStepBehaviour
    {
        protected override IPromise<StepResult> OnStepEnter()
        {
            Promise<StepResult> promise = new Promise<StepResult>();
            
            // The slot is chosen by the same TargetTutorialChestIndex from the tutorial data
            // manager that the chest-claim step reads.
            bool isChestUnlocking = 
                ArmyChestButtonRow.instance[Assets.Scripts.Tutorial.TutorialFlowManager.instance.TutorialDataManager.TargetTutorialChestIndex].IsBeingUnlocked;
            // The promise is settled before it is returned, so the caller receives a result that
            // is already decided.
            promise.Resolve(isChestUnlocking ? StepResult.Success : StepResult.Fail);
            
            return promise;
        }

        protected override void OnStepExitSuccess()
        {
            return;
        }

        protected override void OnStepExitFailed()
        {
            return;
        }

        protected override void OnStepUpdate()
        {
            return;
        }

        protected override void ClearEventsListeners()
        {
            return;
        }
    }
}
