/*
 * Spawns a dummy helicopter and waits for it to die, showing a click pointer on the main ability
 * button while the player's unit is within that ability's range. On entry it reads the range of
 * the local unit's main ability, whose index AbilityUtil picks from the unit's IsArmy flag. Each
 * update compares the distance to the helicopter with that range and shows or hides the pointer,
 * with _isPointerShown preventing repeated calls. The helicopter's Died event resolves Success,
 * and successful exit stops the pointer.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_4
{
    public class GamePhasePlayMonsterDestroyHelicopter : TutorialStepBehaviour
    {
        /// <summary>
        /// The helicopter spawned on entry; its Died event ends the step.
        /// </summary>
        private BaseUnit _targetArmyUnit;
        private bool _isPointerShown;
        /// <summary>
        /// Cached once on entry and never refreshed, so a later change to the ability's range is
        /// not picked up.
        /// </summary>
        private float _mainAbilityRange;
        
        protected override IPromise<StepResult> OnStepEnter()
        {
            Promise<StepResult> promise = new Promise<StepResult>();
            int mainAbilityIndex = AbilityUtil.GetMainAbilityIndex(PlayerControllerClient.Me.Unit.IsArmy);
            BaseAbility mainAbility = PlayerControllerClient.Me.Unit.GetAbilityByIndex(mainAbilityIndex);
            _mainAbilityRange = AbilityUtil.GetAbilityRange(mainAbility, false);
            
            _targetArmyUnit = TutorialUtil.SpawnDummyUnit(UnitType.DummyHelicopter);
            // Never unsubscribed, because ClearEventsListeners does nothing.
            _targetArmyUnit.Damageable.Died += damageable =>
            {
                promise.Resolve(StepResult.Success);
            };
            
            return promise;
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
            // The pointer follows the distance every update, so it appears and disappears as the
            // player moves in and out of range.
            if (IsTargetArmyUnitInValidRange())
            {
                TryShowPointer();
                return;
            }
            
            TryHidePointer();
        }
        
        private void TryShowPointer()
        {
            if (_isPointerShown)
            {
                return;
            }
            
            // The flag is set first, so the pointer is activated only once while the helicopter
            // stays in range.
            _isPointerShown = true;
            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.MainAbilityButton, HandpointerAnimationType.Click);
        }

        private void TryHidePointer()
        {
            if (!_isPointerShown)
            {
                return;
            }

            _isPointerShown = false;
            TutorialUiPointers.instance.StopHandpointerAnimation();
        }

        private bool IsTargetArmyUnitInValidRange()
        {
            float distance = Vector3.Distance(PlayerControllerClient.Me.Unit.transform.position, _targetArmyUnit.transform.position);
            // The comparison is strict, so a unit exactly at the ability's range counts as out of
            // range.
            return distance < _mainAbilityRange;
        }

        protected override void ClearEventsListeners()
        {
            return;
        }
    }
}
