/*
 * Waits for the player's monster to reach the next objective point and shows a joystick swipe
 * pointer when the player is idle. If the unit's x position is already past the next point's, the
 * step resolves at once, without subscribing to input or activating the point. Otherwise it
 * subscribes to PostInput and resolves when the promise from ActivateNextPoint(null, true)
 * completes. Each update hands the last movement time and the wait interval to
 * TutorialUtil.TryShowPointer, and movement input calls TutorialUtil.TryHidePointer.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_4
{
    public class GamePhasePlayMonsterReachWaypoint : TutorialStepBehaviour
    {
        /// <summary>
        /// Seconds without movement input before TutorialUtil may show the pointer again.
        /// </summary>
        [SerializeField]
        [Tooltip("The time to wait before re-showing the pointer in case the user did not move")]
        private float _showPointerWaitTimeInterval = 1.5f;
        
        private bool _isPointerShown;
        /// <summary>
        /// Holds the Time.time of the last movement input; it stays at 0 until the player first
        /// moves.
        /// </summary>
        private float _timeSinceLastMovementData;

        protected override IPromise<StepResult> OnStepEnter()
        {
            Promise<StepResult> promise = new Promise<StepResult>();
            // Resolving early skips the subscription, so ClearEventsListeners later removes a
            // handler that was never added.
            if (DidMonsterPlayerPassObjectivePoint())
            {
                promise.Resolve(StepResult.Success);
                return promise;
            }
            
            PlayerControllerClient.Me.Unit.PostInput += UnitOnPostInput;

            ObjectivePointsManager.instance.ActivateNextPoint(null, true)
                .Done(() =>
                {
                    promise.Resolve(StepResult.Success);
                });
            
            return promise;
        }

        private bool DidMonsterPlayerPassObjectivePoint()
        {
            Vector3 monsterPlayerPosition = PlayerControllerClient.Me.Unit.transform.position;
            // Only x is compared, and the check is strict: a unit at x=120 has passed a point at
            // x=100, while a unit at exactly x=100 has not.
            return monsterPlayerPosition.x > ObjectivePointsManager.instance.GetNextPoint().transform.position.x;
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
            // The time and interval are passed on every update, and TutorialUtil decides whether
            // the pointer appears.
            TutorialUtil.TryShowPointer(HandpointerPositionType.Joystick, HandpointerAnimationType.SwipeRight,
                _timeSinceLastMovementData, _showPointerWaitTimeInterval);
        }

        protected override void ClearEventsListeners()
        {
            // The unit may already be gone when listeners are cleared; in that case unsubscribing
            // is skipped.
            if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null)
            {
                return;
            }
            
            PlayerControllerClient.Me.Unit.PostInput -= UnitOnPostInput;
        }

        private void UnitOnPostInput(PlayerInputCommandInput input, bool isFirstExecution)
        {
            if (!input.HasMovementData)
            {
                return;
            }

            // Updating the time restarts the idle wait that OnStepUpdate passes to TutorialUtil.
            _timeSinceLastMovementData = Time.time;
            TutorialUtil.TryHidePointer();
        }
    }
}
