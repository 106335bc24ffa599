/*
 * Shows a welcome narrator popup with a clickable background blocker and resolves Success when
 * WaitForTouch completes. A click on either the background or the popup runs one handler that
 * closes the popup. These two subscriptions are exactly what ClearEventsListeners removes.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Tutorial.Popups;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Phases.Game_Phase_1
{
    public class GamePhaseWelcomeToGamePopupStep : TutorialStepBehaviour
    {
        protected override IPromise<StepResult> OnStepEnter()
        {
            var promise = new Promise<StepResult>();

            // Need to register for touch to skip to the next step
            TutorialPopups.instance.BackgroundClicked += OnNarratorPopupClicked;
            // With both events subscribed, a tap on the blocker or on the popup itself closes the
            // popup.
            TutorialPopups.instance.NarratorPopupClicked += OnNarratorPopupClicked;
            TutorialPopups.instance.ShowNarratorPopup(new NarratorPopupRequest()
            {
                IsBackgroundBlockerClickable = true,
                ShowBackgroundBlocker = true,
                PopupText = "Welcome to Godzill.io!",
            });

            // Completion comes from WaitForTouch and does not depend on the click handlers that
            // close the popup.
            WaitForTouch().Done(() =>
            {
                promise.Resolve(StepResult.Success);
            });

            return promise;
        }

        private void OnNarratorPopupClicked()
        {
            TutorialPopups.instance.CloseNarratorPopup();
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
            TutorialPopups.instance.BackgroundClicked -= OnNarratorPopupClicked;
            TutorialPopups.instance.NarratorPopupClicked -= OnNarratorPopupClicked;
        }
    }
}
