/*
 * Tutorial step that ends when the meta top bar shows the Lobby screen. If Lobby is already
 * current, it resolves Success at once, without subscribing or showing the pointer. Otherwise it
 * listens to ChangeInMetaScreen and points at the lobby button. Exiting with success stops the
 * hand pointer.
 */
using Analytics.Events.Objects;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.UI.MetaTopBar;
using RSG;

namespace Tutorial.Phases.Lobby_Phase_2
{
    public class LobbyPhaseReturnToLobbyScreen : TutorialStepBehaviour
    {
        private Promise<StepResult> _promise;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            if(MonoSingleton<MetaTopBarUIManager>.instance.CurrentMetaScreenType == MetaScreenType.Lobby)
            {
                _promise.Resolve(StepResult.Success);

                return _promise;
            }

            MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeInMetaScreen;

            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.MetaLobbyButton);

            return _promise;
        }

        private void OnChangeInMetaScreen(MetaScreenType metaScreenType, TriggeredByData triggeredByData, ScreenNavigationData screenNavigationData)
        {
            // Other screens leave the step waiting.
            if (metaScreenType != MetaScreenType.Lobby)
            {
                return;
            }

            _promise.Resolve(StepResult.Success);
        }

        protected override void OnStepExitSuccess()
        {
            TutorialUiPointers.instance.StopHandpointerAnimation();
        }

        protected override void OnStepExitFailed()
        {

        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
            // The manager may already be gone; on the early-success path the handler was never
            // added, and removing it is a no-op for C# events.
            if(MonoSingleton<MetaTopBarUIManager>.instance == null)
            {
                return;
            }

            MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeInMetaScreen;
        }
    }
}
