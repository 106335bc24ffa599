/*
 * Runs the tutorial step where the player must kill the dummy monster while it chases them.
 * OnStepEnter makes the player invulnerable and the monster vulnerable, marks the monster with a
 * world indicator, and sets it following the player at a minimum distance. The monster's Died
 * event resolves Success. For minigun or laser-beam main abilities, a small pointer state machine
 * also runs: hold fire, then move with the joystick, then done once the monster takes damage. A
 * successful exit stops pointers, removes indicators and restores player vulnerability.
 */
using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using RSG;
using Tutorial.Indicators;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// "Defend our city. Focus fire near the monster to disperse its health and destroy it."
/// Added manual [RangeAttribute(x,y)] to change value of _monsterMinimumDistanceFromPlayer (Inspector - TutorialFlowManager - Script Phases - Defend City - Defend City - Monster Minimum Distance From Player)
/// </summary>
namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCityDestroyDummyMonster : TutorialStepBehaviour
    {
        /// <summary>
        /// Pointer sequence states
        /// </summary>
        private enum ClickAndHoldPointerState
        {
            NotActive,
            MainAbility,
            Joystick,
            Completed
        }

        /// <summary>
        /// Slot 0 is read directly here, whereas the helicopter step asks
        /// AbilityUtil.GetMainAbilityIndex.
        /// </summary>
        private const int MAIN_ABILITY_INDEX = 0;

        private Promise<StepResult> _promise;
        private BaseUnit _dummyMonster;
        private TutorialAI _tutorialAi;
        /// <summary>
        /// Not reset in OnStepEnter, so it starts at NotActive only through the enum default.
        /// </summary>
        private ClickAndHoldPointerState _clickAndHoldPointerState;

        /// <summary>
        /// The minimum range the dummy monster will retain while chasing the player
        /// </summary>
        [Range(10, 30), Tooltip("The minimum range the dummy monster should keep from the player"), SerializeField]
        private float _monsterMinimumDistanceFromPlayer = 15;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            PlayerControllerClient.Me.Unit.Damageable.SetInvulnerability(true);

            _dummyMonster = UnitManager.MonsterUnits[0];

            // Let the monster take damage
            _dummyMonster.Damageable.SetInvulnerability(false);

            _dummyMonster.Damageable.Died += OnDummyMonsterDied;

            // Create indicator on the monster
            MonoSingleton<TutorialIndicatorManager>.instance.CreateWorldIndicator(_dummyMonster.CameraFollowTarget, 1);

            BaseAbility playerMainAbility = PlayerControllerClient.Me.Unit.GetAbilityByIndex(MAIN_ABILITY_INDEX);

            // Other main ability types skip the pointer sequence. The step then ends only through
            // the monster's Died event.
            if (playerMainAbility.Type == Assets.Scripts.Types.AbilityType.Minigun || playerMainAbility.Type == Assets.Scripts.Types.AbilityType.LaserBeam)
            {
                ActivateClickAndHoldPointerSequence(proceed: true);
            }

            _tutorialAi = TutorialUtil.SetUnitFollowTarget(_dummyMonster, PlayerControllerClient.Me.Unit.gameObject, _monsterMinimumDistanceFromPlayer);

            return _promise;
        }

        private void ActivateClickAndHoldPointerSequence(bool proceed)
        {
            // && binds tighter than ||. This returns when Completed, or when stepping back from
            // MainAbility, so the sequence never drops to NotActive.
            if (_clickAndHoldPointerState == ClickAndHoldPointerState.Completed ||
                _clickAndHoldPointerState == ClickAndHoldPointerState.MainAbility && proceed == false)
            {
                return;
            }

            if (proceed == true)
            {
                // Example: MainAbility with proceed becomes Joystick. Joystick without proceed
                // returns to MainAbility and shows the hold pointer again.
                _clickAndHoldPointerState++;
            }
            else
            {
                _clickAndHoldPointerState--;
            }

            switch (_clickAndHoldPointerState)
            {
                case ClickAndHoldPointerState.NotActive:
                    break;
                case ClickAndHoldPointerState.MainAbility:
                {
                    TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.MainAbilityButton, HandpointerAnimationType.ClickAndHold);

                    // Removing then adding keeps a single PostInput subscription when MainAbility
                    // is re-entered from Joystick.
                    PlayerControllerClient.Me.Unit.PostInput -= UnitOnPostInput;
                    PlayerControllerClient.Me.Unit.PostInput += UnitOnPostInput;
                    break;
                }

                case ClickAndHoldPointerState.Joystick:
                {
                    TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.Joystick, HandpointerAnimationType.SwipeLeft);

                    // Damaged stays subscribed after falling back to MainAbility, so a hit there
                    // also advances to Joystick.
                    _dummyMonster.Damageable.Damaged -= OnDummyMonsterDamaged;
                    _dummyMonster.Damageable.Damaged += OnDummyMonsterDamaged;
                    break;
                }
                case ClickAndHoldPointerState.Completed:
                {
                    // Completed drops both handlers. The step still waits for the monster's Died
                    // event.
                    PlayerControllerClient.Me.Unit.PostInput -= UnitOnPostInput;
                    _dummyMonster.Damageable.Damaged -= OnDummyMonsterDamaged;
                    TutorialUiPointers.instance.StopHandpointerAnimation();
                    break;
                }

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnDummyMonsterDamaged(Damageable damageable)
        {
            ActivateClickAndHoldPointerSequence(proceed: true);
        }

        private void UnitOnPostInput(PlayerInputCommandInput playerInputCommandInput, bool b)
        {
            // Fire1 while on MainAbility moves forward. Input with no data while on Joystick steps
            // back to the hold pointer.
            if (playerInputCommandInput.IsFire1 == true && _clickAndHoldPointerState == ClickAndHoldPointerState.MainAbility)
            {
                ActivateClickAndHoldPointerSequence(proceed: true);
            }
            else if (playerInputCommandInput.DoesContainData == false && _clickAndHoldPointerState == ClickAndHoldPointerState.Joystick)
            {
                ActivateClickAndHoldPointerSequence(proceed: false);
            }
        }

        private void OnDummyMonsterDied(Damageable damageable)
        {
            _promise.Resolve(StepResult.Success);
        }

        protected override void OnStepExitSuccess()
        {
            TutorialUiPointers.instance.StopHandpointerAnimation();
            TutorialIndicatorManager.instance.DestroyAllIndicators();

            PlayerControllerClient.Me.Unit.Damageable.SetInvulnerability(false);
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
            if (_dummyMonster != null && _dummyMonster.Damageable != null)
            {
                _dummyMonster.Damageable.Died -= OnDummyMonsterDied;
                _dummyMonster.Damageable.Damaged -= OnDummyMonsterDamaged;
            }

            // The null checks let this run after the player controller or its unit is gone.
            if (PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null)
            {
                PlayerControllerClient.Me.Unit.PostInput -= UnitOnPostInput;
            }
        }
    }
}
