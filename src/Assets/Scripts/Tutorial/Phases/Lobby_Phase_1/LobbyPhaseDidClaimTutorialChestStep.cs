/*
 * Checks once, on entry, whether the target tutorial chest slot has been emptied. It resolves at
 * once with Success when the slot's ChestData is null and with Fail otherwise, and it completes
 * the current lobby phase on success. No events are subscribed, so clearing listeners does
 * nothing.
 */
using Assets.Scripts.Tutorial;
using RSG;

namespace Assets.Scripts.Tutorial.Phases.Lobby_Phase_1
{
    public class LobbyPhaseDidClaimTutorialChestStep : TutorialStepBehaviour
    {
        private Promise<StepResult> _promise;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();
            
            // The slot is picked by TargetTutorialChestIndex from the tutorial data manager, and a
            // null ChestData is what counts as claimed.
            bool isChestComplete = 
                ArmyChestButtonRow.instance[TutorialFlowManager.instance.TutorialDataManager.TargetTutorialChestIndex].ChestData == null;
            _promise.Resolve(isChestComplete ? StepResult.Success : StepResult.Fail);
            
            return _promise;
        }

        protected override void OnStepExitSuccess()
        {
            TutorialFlowManager.instance.CompleteCurrentLobbyPhase();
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
