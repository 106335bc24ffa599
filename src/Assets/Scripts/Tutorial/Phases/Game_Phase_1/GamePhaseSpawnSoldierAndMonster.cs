/*
 * Spawns the player's soldier through the server controller and a dummy monster through
 * TutorialUtil, then resolves Success only when the camera's cinematic state completes. Later
 * steps in this phase read the first entry of UnitManager.MonsterUnits.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units;
using RSG;
using Tutorial;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Phases.Game_Phase_1
{
    public class GamePhaseSpawnSoldierAndMonster : TutorialStepBehaviour
    {
        protected override IPromise<StepResult> OnStepEnter()
        {
            var promise = new Promise<StepResult>();

            PlayerControllerClient.Me.ServerController.SpawnUnit(
                new UnitEquippedItems(UnitType.Soldier), null);
            
            TutorialUtil.SpawnDummyUnit(UnitType.DummyMonster, true);
            
            // Resolution depends on the camera, not on the spawn calls, so the step ends only
            // after the cinematic finishes.
            CameraManager.instance
                .WaitForCinematicStateToComplete()
                .Done(() => promise.Resolve(StepResult.Success));

            return promise;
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
        }
    }
}
