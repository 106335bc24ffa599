/*
 * Prepares the game phase where the player controls a monster. On entry it hooks the defense
 * point's death to set the RoundOver state and complete the current game phase. It then turns off
 * unit selection, spawns a dummy soldier and a dummy helicopter and destroys them at once, shows
 * the minimap, spawns a Bruiser, gives the local unit dynamic life and a TutorialHealthController,
 * and starts the monster spawn cinematic. The step resolves Success once the wait for the unit's
 * SpawnInputLockDuration completes. On successful exit, movement and fire controls are enabled and
 * only the first ability button is left on.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

namespace Tutorial.Phases.Game_Phase_4
{
    public class GamePhasePlayMonsterInitialize : TutorialStepBehaviour
    {       
        /// <summary>
        /// Seconds to wait after the unit reaches the minimum health ratio before it can be harmed
        /// again; passed to TutorialHealthController.Setup.
        /// </summary>
        [SerializeField]
        [Tooltip("The time we wait, after unit has reached the minimum allowed health ratio, before marking the unit as vulnerable again")]
        [Range(5f, 15f)]
        private float _waitDurationBeforeMarkingUnitAsVulnerable = 10f;

        /// <summary>
        /// The lowest health ratio allowed for the player's unit, passed to the same Setup call.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField]
        [Tooltip("The minimum allowd health ratio of the monster player unit")]
        private float _monsterPlayerMinimumAllowedHealthRatio = 0.3f;

        /// <summary>
        /// Health given to the player's unit through InitDynamicLife on entry.
        /// </summary>
        [SerializeField]
        [Range(200f, 3000f)]
        [Tooltip("The amount of health the monster player should start with")]
        private float _monsterPlayerHealthAmount = 2000f;
        
        protected override IPromise<StepResult> OnStepEnter()
        {
            Promise<StepResult> promise = new Promise<StepResult>();
            
            // Nothing removes this handler, so it also fires when the defense point dies during a
            // later step, ending the round and the game phase there.
            DefensePoint.Instance.Damageable.Died += damageable =>
            {
                CobraStateMachine.Instance.SetGlobalState(GameStateType.RoundOver, false);
                TutorialFlowManager.instance.CompleteCurrentGamePhase();
            };

            MetaTopBarUIManager.instance.SetUnitSelection(false);
            BaseUnit prevDummySoldier = TutorialUtil.SpawnDummyUnit(UnitType.DummySoldier);
            BaseUnit prevDummyHelicopter = TutorialUtil.SpawnDummyUnit(UnitType.DummyHelicopter);
            // NetworkServer.Destroy removes the objects on the server and on every connected
            // client.
            NetworkServer.Destroy(prevDummySoldier.gameObject);
            NetworkServer.Destroy(prevDummyHelicopter.gameObject);
            
            GameUIManager.instance.SetMiniMap(true);
            PlayerControllerClient.Me.ServerController.SpawnUnit(new UnitEquippedItems(UnitType.Bruiser));
            
            PlayerControllerClient.Me.Unit.Damageable.InitDynamicLife(UnitMetaType.Army, _monsterPlayerHealthAmount);
            // A new TutorialHealthController is added on each entry and configured from the two
            // fields above.
            PlayerControllerClient.Me.Unit.gameObject.AddComponent<TutorialHealthController>()
                .Setup(_monsterPlayerMinimumAllowedHealthRatio, _waitDurationBeforeMarkingUnitAsVulnerable);
            
            CameraManager.instance.InitiateMonsterSpawnCinematicSequence();
            // The promise resolves only when this wait ends, so the next step cannot begin before
            // the unit's spawn input lock duration has passed.
            WaitFor(PlayerControllerClient.Me.Unit.SpawnInputLockDuration)
                .Done(() =>
                {
                    promise.Resolve(StepResult.Success);
                });

            return promise;
        }

        protected override void OnStepExitSuccess()
        {
            ControlManager.instance.SetMovementJoystick(true);
            ControlManager.instance.SetFireControls(true);
            // All ability buttons are turned off first, so index 0 is the only one left enabled.
            ControlManager.instance.SetAbilityButtons(false);
            ControlManager.instance.SetAbilityButton(0, true);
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
            return;
        }
    }
}
