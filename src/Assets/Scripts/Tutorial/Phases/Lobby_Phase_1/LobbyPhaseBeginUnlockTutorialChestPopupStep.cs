/*
 * Waits for the player to answer a popup while a hand pointer animates a click on its confirm
 * button, and turns that answer into the step's result. Entering creates a promise and subscribes
 * to the popup manager's Closed and ClickedConfirm events. Either handler stops the pointer
 * animation and resolves the promise: Success for confirm, Fail for close. ClearEventsListeners
 * removes both subscriptions.
 */
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Types;
using RSG;

namespace Assets.Scripts.Tutorial.Phases.Lobby_Phase_1
{
    public class LobbyPhaseBeginUnlockTutorialChestPopupStep : TutorialStepBehaviour
    {
        /// <summary>
        /// A new promise is created on each entry and kept as a field, so the event handlers that
        /// run later can resolve it.
        /// </summary>
        private Promise<StepResult> _promise;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            // These handlers are removed in ClearEventsListeners with the same method groups, so
            // they must stay named methods and not lambdas.
            PopupManager.instance.Closed += OnPopupClosed;
            PopupManager.instance.ClickedConfirm += OnClickedConfirm;
            
            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.PopupConfirmButton,
                HandpointerAnimationType.Click);
            
            return _promise;
        }

        private void OnPopupClosed(IPopup popup, PopupTerminationType popupTerminationType)
        {
            TutorialUiPointers.instance.StopHandpointerAnimation();
            // Closing the popup without pressing confirm counts as a failure of this step.
            _promise.Resolve(StepResult.Fail);
        }

        private void OnClickedConfirm(IPopup popup, PopupTerminationType popupTerminationType)
        {
            TutorialUiPointers.instance.StopHandpointerAnimation();
            _promise.Resolve(StepResult.Success);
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
            PopupManager.instance.Closed -= OnPopupClosed;
            PopupManager.instance.ClickedConfirm -= OnClickedConfirm;
        }
    }
}
