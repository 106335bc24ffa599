/*
 * Runs the step where the player kills the dummy monster with the main ability, after which the
 * current game phase is completed. On entry it shows the pointer on the main ability button,
 * recalculates that ability's damage, marks the first monster with a world indicator and listens
 * to its Damaged and Died events. Each hit hides the pointer and records the time, and
 * OnStepUpdate shows the pointer again after a quiet period. On death it clears the indicators,
 * plays the army won camera animation and resolves after a delay.
 */
using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Utils;
using RSG;
using Tutorial.Indicators;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_2
{
    public class GamePhaseHelicopterKillMonster : TutorialStepBehaviour
    {
        [Tooltip("The amount of time to wait before showing the pointer after no input received")]
        [Range(0, 3f)]
        [SerializeField]
        private float _durationToWaitBeforeShowingPointer = 2f;
        
        [Tooltip("The duration of the army won animation before moving to next step")]
        [Range(0,5)]
        [SerializeField]
        private float _armyWonAnimationDuration = 3f;
        
        private BaseUnit _dummyMonster;
        private Promise<StepResult> _promise;
        /// <summary>
        /// Starts at 0, but the pointer is already shown on entry, so this value only matters once
        /// a hit has hidden the pointer.
        /// </summary>
        private float _lastDamagedTime;
        /// <summary>
        /// Stops ActivateUiPointer from being called every frame. It is true whenever the pointer
        /// is shown and false after a hit hides it.
        /// </summary>
        private bool _isPointerShown;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();
            
            int mainAbilityIndex = AbilityUtil.GetMainAbilityIndex(PlayerControllerClient.Me.Unit.IsArmy);
            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.MainAbilityButton, HandpointerAnimationType.Click);
            _isPointerShown = true;

            var mainAbility = PlayerControllerClient.Me.Unit.GetAbilityByIndex(mainAbilityIndex) as BaseDamageAbility;
            if (mainAbility != null)
            {
                // Called without an override amount.
                mainAbility.DynamicDamageAmount.RecalculateDamage();
            }
            else
            {
                // Rejecting ends the step with an exception, and the early return skips the
                // monster subscriptions. ClearEventsListeners then finds _dummyMonster null and
                // returns.
                _promise.Reject(new Exception($"Unable to resolve {nameof(GamePhaseHelicopterKillMonster)} because unit's as no {nameof(BaseDamageAbility)}"));
                Scenes.ReturnToPeloaderScene();
                return _promise;
            }
            
            _dummyMonster = UnitManager.MonsterUnits[0];
            _dummyMonster.Damageable.Damaged += OnDummyMonsterDamaged;
            _dummyMonster.Damageable.Died += OnDummyMonsterDied;
            
            // Put an indicator on the dummy
            TutorialIndicatorManager.instance.CreateWorldIndicator(_dummyMonster.CameraFollowTarget, 1f);

            return _promise;
        }

        private void OnDummyMonsterDied(Damageable damageable)
        {
            TutorialIndicatorManager.instance.DestroyAllIndicators();
            CameraManager.instance.ActivateWonAnimation(Assets.Scripts.Types.UnitMetaType.Army);
            // With the default of 3, Success arrives 3 seconds after death, so the won animation
            // plays before the next step.
            WaitFor(_armyWonAnimationDuration).Done(() => _promise.Resolve(StepResult.Success));
        }

        private void OnDummyMonsterDamaged(Damageable damageable)
        {
            // Hits on a monster that is no longer alive do not hide the pointer or reset the
            // timer.
            if (damageable.IsAlive == false)
                return;

            _lastDamagedTime = Time.time;

            TutorialUiPointers.instance.StopHandpointerAnimation();
            _isPointerShown = false;
        }

        protected override void OnStepExitSuccess()
        {
            TutorialUiPointers.instance.StopHandpointerAnimation();
            // Besides stopping the pointer, success tells TutorialFlowManager to complete the
            // current game phase.
            TutorialFlowManager.instance.CompleteCurrentGamePhase();
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
            TryShowMainAbilityPointer();
        }

        private void TryShowMainAbilityPointer()
        {
            // With the default 2-second wait, a hit at time 10.0 keeps the pointer hidden until
            // Time.time reaches 12.0. It reappears on the next update, unless the monster has
            // died.
            if (!_dummyMonster.Damageable.IsAlive || _isPointerShown || Time.time - _lastDamagedTime < _durationToWaitBeforeShowingPointer)
                return;
            
            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.MainAbilityButton, HandpointerAnimationType.Click);
            _isPointerShown = true;
        }

        protected override void ClearEventsListeners()
        {
            // Skips cleanup when entry rejected before _dummyMonster was assigned.
            if (_dummyMonster == null || _dummyMonster.Damageable == null)
                return;

            _dummyMonster.Damageable.Damaged -= OnDummyMonsterDamaged;
            _dummyMonster.Damageable.Died -= OnDummyMonsterDied;
        }
    }
}
