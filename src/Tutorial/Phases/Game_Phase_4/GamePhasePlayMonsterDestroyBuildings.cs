/*
 * Runs the step where the player's monster must head for the next objective point while buildings
 * are highlighted as targets. On entry it plays an announcement, subscribes to the local unit's
 * PostInput, collects the Building components under every active ZoneDataDummy in the scene, and
 * starts an indication animation on them. The step resolves Success when the promise from
 * ObjectivePointsManager.ActivateNextPoint completes. Each update repeats the building indication
 * no more often than _playIndicationOnBuildingsInterval allows. It also shows a joystick swipe
 * pointer after _showPointerWaitTimeInterval seconds without movement input, and any movement
 * input hides the pointer again.
 */
using System.Collections.Generic;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using RSG;
using UnityEngine;
namespace Tutorial.Phases.Game_Phase_4
{
    public class GamePhasePlayMonsterDestroyBuildings : TutorialStepBehaviour
    {
        /// <summary>
        /// Text passed to the in-game announcement once, on entry.
        /// </summary>
        [SerializeField]
        [TextArea]
        [Tooltip("The destroy buildings announcement message")]
        private string _destroyBuildingsMessage;

        [Range(0.25f, 1f)]
        [Tooltip("The size of the trade center target indicator")]
        [SerializeField]
        private float _tradeCenterTargetIndicatorSize = 0.5f;

        /// <summary>
        /// Seconds without movement input before the swipe pointer is shown again; with 3, a last
        /// movement at time 10 brings the pointer back at the first update where Time.time is at
        /// least 13.
        /// </summary>
        [SerializeField]
        [Tooltip("The time to wait before re-showing the pointer in case the user did not move")]       
        private float _showPointerWaitTimeInterval = 3f;

        /// <summary>
        /// Minimum number of seconds between two indication passes over the buildings.
        /// </summary>
        [SerializeField]
        [Range(0.5f, 10f)]
        [Tooltip("The time to wait before re-activating the indication animation on the buildings")]
        private float _playIndicationOnBuildingsInterval = 2f;

        /// <summary>
        /// A building's delay is its x position divided by the last segment's length, times this
        /// factor; with 3, a building at x=50 in a segment 100 long starts after 1.5.
        /// </summary>
        [SerializeField]
        [Tooltip("The delay factor we should muliply according to the building relative x position when playing the indication animation")]
        private float _buildingIndicationDelayFactor = 3f;

        /// <summary>
        /// Filled once on entry; destroyed buildings stay in the list and are skipped on each pass.
        /// </summary>
        private List<Building> _activeBuildings;
        private bool _isPointerShown;
        /// <summary>
        /// Holds the Time.time of the most recent movement input, not an elapsed duration; it
        /// starts at 0 until the first movement.
        /// </summary>
        private float _timeSinceLastMovementData;
        /// <summary>
        /// Holds the Time.time of the last indication pass; because it starts at 0, the first call
        /// plays at once unless Time.time is still below the interval.
        /// </summary>
        private float _timeSinceLastPlayIndicationOnBuildings;

        protected override IPromise<StepResult> OnStepEnter()
        {
            Promise<StepResult> promise = new Promise<StepResult>();
            
            GameUIManager.instance.InGameAnnouncement.TryPlayMessage(_destroyBuildingsMessage, true);

            // Removed in ClearEventsListeners, which skips the removal if the unit is already
            // gone.
            PlayerControllerClient.Me.Unit.PostInput += UnitOnPostInput;

            _activeBuildings = new List<Building>();
            // FindObjectsOfType returns only active zones, but passing true to
            // GetComponentsInChildren also collects buildings that are inactive inside them.
            ZoneDataDummy[] activeZones = Object.FindObjectsOfType<ZoneDataDummy>();
            for (int i = 0; i < activeZones.Length; i++)
            {
                Building[] activeBuildingsInZone = activeZones[i].GetComponentsInChildren<Building>(true);
                _activeBuildings.AddRange(activeBuildingsInZone);
            }

            // The first pass runs on entry, through the same interval check that OnStepUpdate
            // uses.
            TryPlayIndicationOnBuildings();

            // Completion depends only on this objective point, not on how many buildings are
            // destroyed.
            ObjectivePointsManager.instance
                .ActivateNextPoint()
                .Done(() =>
                {
                    promise.Resolve(StepResult.Success);
                });

            return promise;
        }

        private void TryPlayIndicationOnBuildings()
        {
            // With the default interval of 2, a call at 11.5 after a pass at 10 returns here, and
            // a call at 12 plays again.
            if (Time.time - _timeSinceLastPlayIndicationOnBuildings < _playIndicationOnBuildingsInterval)
            {
                return;
            }
            
            int buildingsAmount = _activeBuildings.Count;
            // This length turns each building's x position into a ratio, so buildings further
            // along the segment start their animation later.
            float lastSegmentWidth = SegmentManager.GetLastSegmentLength();

            for (int i = 0; i < buildingsAmount; i++)
            {
                Building activeBuilding = _activeBuildings[i];
                // Skips buildings that have no Damageable, are no longer alive, or have no hit
                // indication controller.
                if (activeBuilding.Damageable == null || !activeBuilding.Damageable.IsAlive || activeBuilding.Damageable.HitIndicationController == null)
                {
                    continue;
                }

                float buildingXPositionRatio = activeBuilding.transform.position.x / lastSegmentWidth;
                activeBuilding.Damageable.HitIndicationController.PlayIndicationLoop(1, buildingXPositionRatio * _buildingIndicationDelayFactor);
            }

            // The time is stamped after the pass, so the interval is measured from the last pass
            // that actually ran.
            _timeSinceLastPlayIndicationOnBuildings = Time.time;
        }

        private void UnitOnPostInput(PlayerInputCommandInput input, bool isFirstExecution)
        {
            // Input without movement data leaves the idle timer running, so the pointer can still
            // appear.
            if (!input.HasMovementData)
            {
                return;
            }

            // Resetting this time restarts the idle wait that TryShowPointer checks.
            _timeSinceLastMovementData = Time.time;
            TryHidePointer();
        }

        private void TryHidePointer()
        {
            if (!_isPointerShown)
            {
                return;
            }
            
            TutorialUiPointers.instance.StopHandpointerAnimation();
            _isPointerShown = false;
        }

        private void TryShowPointer()
        {
            // The flag stops repeated activation while the pointer is up, and the time check keeps
            // it hidden until the player has been idle long enough.
            if (_isPointerShown || Time.time - _timeSinceLastMovementData < _showPointerWaitTimeInterval)
            {
                return;
            }
            
            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.Joystick, HandpointerAnimationType.SwipeRight);
            _isPointerShown = true;
        }

        protected override void OnStepExitSuccess()
        {
            // Stops the pointer in case it is still showing when the objective completes.
            TutorialUiPointers.instance.StopHandpointerAnimation();
        }

        protected override void OnStepExitFailed()
        {
            return;
        }

        protected override void OnStepUpdate()
        {
            // Both calls throttle themselves, so calling them every update is cheap.
            TryShowPointer();
            TryPlayIndicationOnBuildings();
        }

        protected override void ClearEventsListeners()
        {
            // The unit may already be gone when listeners are cleared; in that case unsubscribing
            // is skipped.
            if (PlayerControllerClient.Me == null ||
                PlayerControllerClient.Me.Unit == null)
            {
                return;
            }

            PlayerControllerClient.Me.Unit.PostInput -= UnitOnPostInput;
        }
    }
}
