/*
 * Teaches movement. On entry it enables the joystick, only the main ability button and the fire
 * controls, shows a swipe pointer on the joystick and activates the next objective point. It
 * resolves Success when that point's promise completes. Any input carrying movement data records
 * the time and hides the pointer, and OnStepUpdate shows it again after a period without movement.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Utils;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_2
{
    public class GamePhaseHelicopterMoveToWaypoint : TutorialStepBehaviour
    {
        [Tooltip("The time to wait before re-showing the pointer in case the user did not move")]
        [Range(0, 5f)]
        [SerializeField]
        private float _showPointerWaitTimeInterval = 3f;
        
        private bool _isPointerShown;
        /// <summary>
        /// Holds the Time.time of the most recent movement input. It starts at 0, but the pointer
        /// is shown on entry, so it only matters after the first movement.
        /// </summary>
        private float _timeSinceLastMovementData;

        protected override IPromise<StepResult> OnStepEnter()
        {
            var promise = new Promise<StepResult>();

            ControlManager.instance.SetMovementJoystick(true);
            // All ability buttons are turned off first, and only the main one is turned back on
            // below.
            ControlManager.instance.SetAbilityButtons(false);

            int mainAbilityIndex = AbilityUtil.GetMainAbilityIndex(PlayerControllerClient.Me.Unit.IsArmy);
            ControlManager.instance.SetAbilityButton(mainAbilityIndex, true);
            ControlManager.instance.SetFireControls(true);

            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.Joystick, HandpointerAnimationType.SwipeLeft);
            _isPointerShown = true;

            PlayerControllerClient.Me.Unit.PostInput += UnitOnPostInput;

            ObjectivePointsManager.instance.ActivateNextPoint()
                .Done(() => promise.Resolve(StepResult.Success));

            return promise;
        }

        private void UnitOnPostInput(PlayerInputCommandInput input, bool isFirstExecution)
        {
            // Input with only fire and no movement neither hides the pointer nor resets the idle
            // timer.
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
            // With the default 3-second interval, movement last seen at 20.0 keeps the pointer
            // hidden until Time.time reaches 23.0.
            if (_isPointerShown || Time.time - _timeSinceLastMovementData < _showPointerWaitTimeInterval)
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
            if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null)
                return;

            // PostInput is the only subscription this step makes, so removing it is all the
            // cleanup needed.
            PlayerControllerClient.Me.Unit.PostInput -= UnitOnPostInput;
        }
    }
}
