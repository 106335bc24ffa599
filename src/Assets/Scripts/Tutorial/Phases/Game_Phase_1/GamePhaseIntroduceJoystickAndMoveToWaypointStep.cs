/*
 * A tutorial step that teaches movement: it enables the movement joystick, shows an animated hand
 * pointer over it and activates the next objective point, succeeding when that point's promise
 * resolves. The unit's PostInput event hides the pointer whenever input carries movement, and each
 * update re-shows it once the player has not moved for longer than the configured interval.
 * _isPointerShown stops both paths from repeating work, and ClearEventsListeners unsubscribes from
 * PostInput.
 */
using RSG;
using UnityEngine;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial.Popups;

namespace Assets.Scripts.Tutorial.Phases.Game_Phase_1
{
    public class GamePhaseIntroduceJoystickAndMoveToWaypointStep : TutorialStepBehaviour
    {
        [SerializeField]
        [Tooltip("The time to wait before re-showing the pointer in case the user did not move")]
        private float _showPointerWaitTimeInterval = 3f;

        private bool _isPointerShown;

        /// <summary>
        /// Holds the Time.time at which movement input last arrived; it is only compared after the
        /// pointer has been hidden, which itself needs movement input, so its initial zero is never
        /// used.
        /// </summary>
        private float _timeSinceLastMovementData;

        protected override IPromise<StepResult> OnStepEnter()
        {
            var promise = new Promise<StepResult>();

            // Enable movement joystick
            ControlManager.instance.SetMovementJoystick(true);

            // Show the hand pointer beside the joystick
            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.Joystick, HandpointerAnimationType.SwipeLeft);
            _isPointerShown = true;

            // Try to hide the handpointer when user hold the joystick
            PlayerControllerClient.Me.Unit.PostInput += UnitOnPostInput;

            // Activate the next objective point; the step resolves once it is completed
            ObjectivePointsManager.instance.ActivateNextPoint(null, true).Done(() =>
            {
                promise.Resolve(StepResult.Success);
            });


            return promise;
        }

        private void UnitOnPostInput(PlayerInputCommandInput input, bool isFirstExecution)
        {
            if (!input.HasMovementData)
                return;

            _timeSinceLastMovementData = Time.time;

            TryHidePointer();
        }

        private void TryHidePointer()
        {
            if (!_isPointerShown)
                return;

            TutorialUiPointers.instance.StopHandpointerAnimation();
            _isPointerShown = false;
        }

        private void TryShowPointer()
        {
            // The comparison is strict: with the default 3 s and the last movement at 10 s, the
            // pointer returns on the first update after 13 s, and any new movement in between
            // restarts the wait.
            if (_isPointerShown || (Time.time - _timeSinceLastMovementData) <= _showPointerWaitTimeInterval)
                return;

            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.Joystick, HandpointerAnimationType.SwipeLeft);
            _isPointerShown = true;
        }

        protected override void OnStepExitSuccess()
        {
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
            TryShowPointer();
        }

        protected override void ClearEventsListeners()
        {
            PlayerControllerClient.Me.Unit.PostInput -= UnitOnPostInput;
        }
    }
}
