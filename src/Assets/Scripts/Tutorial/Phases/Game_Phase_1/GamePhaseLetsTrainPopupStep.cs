/*
 * Shows a narrator popup with a training message, waits for a touch, closes the popup and then
 * resolves Success. It subscribes to nothing itself, so its exit, update and cleanup hooks are
 * empty.
 */
using Assets.Scripts.Tutorial.Popups;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Phases.Game_Phase_1
{
    public class GamePhaseLetsTrainPopupStep : TutorialStepBehaviour
    {
        protected override IPromise<StepResult> OnStepEnter()
        {
            var promise = new Promise<StepResult>();

            // Need to register for touch to skip to the next step
            TutorialPopups.instance.SetNarratorPopupText("Let's finish some basic training drills");
            // The popup is closed in Then, before Done runs, so it is already gone when the step
            // reports success.
            WaitForTouch().Then(() =>
              {
                  TutorialPopups.instance.CloseNarratorPopup();
              })
              .Done(() =>
              {
                 promise.Resolve(StepResult.Success);
              });
            
            return promise;
        }

        protected override void OnStepExitSuccess()
        {
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
        }
    }
}
