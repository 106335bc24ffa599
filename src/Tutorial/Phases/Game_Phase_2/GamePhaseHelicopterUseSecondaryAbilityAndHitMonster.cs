/*
 * Runs the tutorial step that has the player hit the dummy monster with the secondary ability.
 * OnStepEnter zeroes the main ability's dynamic damage, enables the secondary ability button with
 * a pointer on it, and listens once for damage to the first monster in UnitManager. The first
 * damage event stops the pointer and resolves Success after a configurable delay. If the main
 * ability is not a BaseDamageAbility, the step rejects and returns to the preloader scene.
 */
using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Utils;
using RSG;
using UnityEngine;

/// <summary>
/// "Mechs fire rockets, helicopters drop bombs. Tap the bomb button to test them out."
/// Added manual [RangeAttribute(x,y)] to change value of _postDamagingMonsterDelay (Inspector - TutorialFlowManager - Script Phases - Helicopter - Post Damaging Monster Delay)
/// </summary>
namespace Tutorial.Phases.Game_Phase_2
{
    public class GamePhaseHelicopterUseSecondaryAbilityAndHitMonster : TutorialStepBehaviour
    {
        private const float NO_DAMAGE_AMOUNT = 0;

        private BaseUnit _dummyMonster;
        private Promise<StepResult> _promise;

        [Range(0, 5), Tooltip("The amount of time we wait after damaging the monster before resolvin this step"), SerializeField]
        private float _postDamagingMonsterDelay = 2;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            // Disable the player's main ability damage
            int mainAbilityIndex = AbilityUtil.GetMainAbilityIndex(PlayerControllerClient.Me.Unit.IsArmy);
            // Both index helpers take IsArmy, so which slots are used depends on the side of the
            // player's unit.
            int secondaryAbilityIndex = AbilityUtil.GetSecondaryAbilityIndex(PlayerControllerClient.Me.Unit.IsArmy);
            BaseDamageAbility mainAbility = PlayerControllerClient.Me.Unit.GetAbilityByIndex(mainAbilityIndex) as BaseDamageAbility;

            if (mainAbility != null)
            {
                mainAbility.DynamicDamageAmount.RecalculateDamage(NO_DAMAGE_AMOUNT);
            }
            else
            {
                // Returns before _dummyMonster is set, so ClearEventsListeners sees null and skips
                // unsubscribing.
                _promise.Reject(new Exception("Unable to get player's main ability"));
                Scenes.ReturnToPeloaderScene();
                return _promise;
            }

            ControlManager.instance.SetAbilityButton(secondaryAbilityIndex, true);
            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.SecondaryAbilityButton);

            // Assumes at least one monster exists, such as the dummy spawned by the helicopter
            // selection step. An empty list throws here.
            _dummyMonster = UnitManager.MonsterUnits[0];
            _dummyMonster.Damageable.Damaged += OnDummyMonsterDamaged;

            return _promise;
        }

        private void OnDummyMonsterDamaged(Damageable damageable)
        {
            // Unsubscribes first, so further hits during the delay cannot start another wait or
            // resolve again.
            _dummyMonster.Damageable.Damaged -= OnDummyMonsterDamaged;
            TutorialUiPointers.instance.StopHandpointerAnimation();

            // With the default of 2, Success comes about two seconds after the first hit. The
            // inspector range is 0 to 5.
            WaitFor(_postDamagingMonsterDelay).Done(() =>
            {
                _promise.Resolve(StepResult.Success);
            });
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
            if (_dummyMonster == null || _dummyMonster.Damageable == null) { return; }
            _dummyMonster.Damageable.Damaged -= OnDummyMonsterDamaged;
        }
    }
}
