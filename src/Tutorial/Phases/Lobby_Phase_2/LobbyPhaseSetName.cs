/*
 * Tutorial step that opens the set-name popup and resolves Success when EnterNameCanvas raises
 * NameSet. The current lobby phase is completed on successful exit.
 */
using Analytics.Events.Objects;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.UI.MetaTopBar;
using RSG;

namespace Tutorial.Phases.Lobby_Phase_2
{
    public class LobbyPhaseSetName : TutorialStepBehaviour
    {
        protected override IPromise<StepResult> OnStepEnter()
        {
            var promise = new Promise<StepResult>();

            LobbyUiManager.instance.DisplaySetNamePopup();
            LobbyUiManager.instance.EnterNameCanvas.NameSet += () => promise.Resolve(StepResult.Success);

            return promise;
        }

        protected override void OnStepExitSuccess()
        {
            // Runs on exit, after the promise has resolved Success.
            TutorialFlowManager.instance.CompleteCurrentLobbyPhase();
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
