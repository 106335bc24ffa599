/*
 * Points the player at the Armory button in the top bar and waits until they open the Armory
 * screen. On entry the lobby's play button is turned off, a hand pointer starts a click animation,
 * and a ChangeInMetaScreen handler is subscribed. The handler ignores every screen except Armory
 * and resolves Success when the Armory opens. On successful exit the pointer animation stops, and
 * ClearEventsListeners unsubscribes the handler.
 */
using Analytics.Events.Objects;
using Assets.Scripts.Managers;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.UI;
using Assets.Scripts.UI.MetaTopBar;
using RSG;

namespace Assets.Scripts.Tutorial.Phases.Lobby_Phase_1
{
    public class LobbyPhaseMetaArmoryPointerStep : TutorialStepBehaviour
    {
        private Promise<StepResult> _promise;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            LobbyUI.instance.SetPlayButton(false);

            MetaTopBarUIManager.instance.ChangeInMetaScreen += OnChangeInMetaScreen;
            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.MetaArmoryButton,
                HandpointerAnimationType.Click);

            return _promise;
        }

        private void OnChangeInMetaScreen(MetaScreenType metaScreenType, TriggeredByData triggeredByData, ScreenNavigationData navigationData)
        {
            // Changes to any other meta screen leave the promise pending, so the step keeps
            // waiting rather than failing.
            if (metaScreenType != MetaScreenType.Armory)
            {
                return;
            }
            
            // Only the Armory screen resolves the step; nothing here resolves it with Fail.
            _promise.Resolve(StepResult.Success);
        }

        protected override void OnStepExitSuccess()
        {
            TutorialUiPointers.instance.StopHandpointerAnimation();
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
            MetaTopBarUIManager.instance.ChangeInMetaScreen -= OnChangeInMetaScreen;
        }
    }
}
