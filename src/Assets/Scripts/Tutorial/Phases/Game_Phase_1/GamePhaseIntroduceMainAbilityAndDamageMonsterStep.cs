/*
 * Runs the tutorial step that teaches the main ability. On entry it leaves only the main ability
 * button and the fire controls usable, points the hand at that button, and listens to the player
 * unit's input and to the first monster's health. The first fire input moves the pointer to the
 * joystick and activates the next objective point. When that point completes and the step is still
 * open, the pointer goes back to the main ability button. The step resolves Success once the
 * monster's life ratio falls to half or lower.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Utils;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Phases.Game_Phase_1
{
    public class GamePhaseIntroduceMainAbilityAndDamageMonsterStep : TutorialStepBehaviour
    {
        /// <summary>
        /// Kept as a field so the health handler and the objective-point callback both work on the
        /// same promise that OnStepEnter returns.
        /// </summary>
        private Promise<StepResult> _promise;
        private BaseUnit _dummyTarget;
        /// <summary>
        /// The check uses &lt;= against LifeRatio, so a ratio of exactly 0.5 resolves the step and
        /// 0.51 does not.
        /// </summary>
        private const float DUMMY_TARGET_HEALTH_PERCENTAGE = 0.5f;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            int mainAbilityIndex = AbilityUtil.GetMainAbilityIndex(PlayerControllerClient.Me.Unit.IsArmy);
            
            // All ability buttons are turned off first, and only the main one is turned back on
            // below, so it is the only ability the player can use.
            ControlManager.instance.SetAbilityButtons(false);
            ControlManager.instance.SetFireControls(true);
            ControlManager.instance.SetAbilityButton(mainAbilityIndex, true);
            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.MainAbilityButton, HandpointerAnimationType.Click);
                        
            // Expects at least one monster unit to exist already; index 0 of an empty list would
            // throw.
            _dummyTarget = UnitManager.MonsterUnits[0];
            _dummyTarget.Damageable.HealthChanged += OnMonsterDummyHealthChanged;

            PlayerControllerClient.Me.Unit.PostInput += UnitOnPostInput;

            return _promise;
        }

        private void UnitOnPostInput(PlayerInputCommandInput input, bool isFirstExecution)
        {
            // Input without Fire1, such as plain movement, is ignored and the handler stays
            // subscribed.
            if (!input.IsFire1)
                return;
            
            // Only applies once, if the pointer was shown once and already unregister it
            PlayerControllerClient.Me.Unit.PostInput -= UnitOnPostInput;
         
            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.Joystick, HandpointerAnimationType.SwipeLeft);

            ObjectivePointsManager.instance.ActivateNextPoint().Done(() =>
            {
                // The objective point can finish after the monster has already reached half
                // health. Showing the pointer again then would bring it back after
                // OnStepExitSuccess has stopped it.
                if (_promise.CurState == PromiseState.Resolved)
                    return;

                TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.MainAbilityButton, HandpointerAnimationType.Click);
            });
        }

        private void OnMonsterDummyHealthChanged(Damageable damageable, float f)
        {
            if (damageable.LifeRatio > DUMMY_TARGET_HEALTH_PERCENTAGE)
                return;

            // Unsubscribing before resolving stops later health changes from reaching Resolve
            // again.
            damageable.HealthChanged -= OnMonsterDummyHealthChanged;

            _promise.Resolve(StepResult.Success);
        }

        protected override void OnStepExitSuccess()
        {
            TutorialUiPointers.instance.StopHandpointerAnimation();
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
            // Relies on Unity object truthiness, so a destroyed unit or component is skipped
            // instead of being dereferenced.
            if (_dummyTarget && _dummyTarget.Damageable)
                _dummyTarget.Damageable.HealthChanged -= OnMonsterDummyHealthChanged;

            if (PlayerControllerClient.Me && PlayerControllerClient.Me.Unit)
                PlayerControllerClient.Me.Unit.PostInput -= UnitOnPostInput;
        }
    }
}
