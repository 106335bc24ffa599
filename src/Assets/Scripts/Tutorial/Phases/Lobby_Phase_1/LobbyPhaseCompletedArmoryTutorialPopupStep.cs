/*
 * Shows a narrator popup that congratulates the player, then completes the current lobby phase. On
 * entry the top bar is switched to the lobby screen, and the background and narrator-popup click
 * events are both hooked to a handler that calls CloseNarratorPopup. When the promise returned by
 * ShowNarratorPopup completes, the step resolves as Success. OnStepExitSuccess then asks
 * TutorialFlowManager to complete the lobby phase.
 */
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.UI.MetaTopBar;
using RSG;

namespace Assets.Scripts.Tutorial.Phases.Lobby_Phase_1
{
    public class LobbyPhaseCompletedArmoryTutorialPopupStep : TutorialStepBehaviour
    {
        protected override IPromise<StepResult> OnStepEnter()
        {
            // A local promise is enough here because only the Done callback below resolves it.
            Promise<StepResult> promise = new Promise<StepResult>();

            MetaTopBarUIManager.instance.SetMetaScreenType(MetaScreenType.Lobby);

            // One handler serves both events, and the request makes the background blocker
            // clickable, so a click on either the popup or the background closes it.
            TutorialPopups.instance.BackgroundClicked += OnNarratorPopupClicked;
            TutorialPopups.instance.NarratorPopupClicked += OnNarratorPopupClicked;
            
            TutorialPopups.instance.ShowNarratorPopup(new NarratorPopupRequest
            {
                ShowBackgroundBlocker = true,
                IsBackgroundBlockerClickable = true,
                PopupText = "Congratulations! You successfully upgraded an ability! You may now continue playing the game!"
            }).Done(() =>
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
            // This runs only on successful exit, so the phase completes only after the popup's
            // promise has finished.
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
            TutorialPopups.instance.BackgroundClicked -= OnNarratorPopupClicked;
            TutorialPopups.instance.NarratorPopupClicked -= OnNarratorPopupClicked;
        }
    }
}
