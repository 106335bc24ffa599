/*
 * Points the player at the armory ability display for the epic ability's slot and succeeds when
 * that display's change button is clicked. Entry fails unless the armory is already showing the
 * unit type that owns the epic ability. Switching the selection to any other unit type fails the
 * step.
 */
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Units;
using RSG;

namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCitySelectEpicAbilityDisplay : TutorialStepBehaviour
    {
        private Promise<StepResult> _promise;
        private UnitType _targetUnitType;
        private ArmoryAbilityDisplay _targetArmoryAbilityDisplay;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            var epicAbility = TutorialFlowManager.instance.TutorialDataManager.AvailableEpicAbilityMetadata;
            _targetUnitType = epicAbility.UnitType;
            // The step needs the armory to be showing the epic ability's unit, so it fails without
            // subscribing anything when another unit is shown.
            if (ArmoryUiManager.instance.CurrentDisplayedUnitType != _targetUnitType)
            {
                _promise.Resolve(StepResult.Fail);
                return _promise;
            }
            ArmoryUiManager.instance.SelectedUnitTypeChanged += OnSelectedUnitTypeChanged;
            // The MainBot slot maps to the main display, and every other slot maps to the
            // secondary display.
            _targetArmoryAbilityDisplay = epicAbility.Slot == AbilitySlot.MainBot ? ArmoryUiManager.instance.MainAbilityDisplay : ArmoryUiManager.instance.SecondaryAbilityDisplay;
            _targetArmoryAbilityDisplay.ChangeClicked += OnAbilityClickSuccess;
            TutorialUiPointers.instance.ActivateUiPointer(_targetArmoryAbilityDisplay.RectTransform, HandpointerAnimationType.Click);
            return _promise;
        }

        private void OnSelectedUnitTypeChanged(UnitType unitType, UnitEquippedItems unitEquippedItems)
        {
            // Reselecting the target unit type is ignored; only a change to a different type fails
            // the step.
            if(unitType == _targetUnitType) return;
            _promise.Resolve(StepResult.Fail);
        }

        private void OnAbilityClickSuccess(byte slot)
        {
            // A click on any slot counts as success.
            _promise.Resolve(StepResult.Success);
        }

        protected override void OnStepExitSuccess(){}

        protected override void OnStepExitFailed(){}

        protected override void OnStepUpdate(){}

        protected override void ClearEventsListeners()
        {
            if (ArmoryUiManager.instance != null)
            {
                ArmoryUiManager.instance.SelectedUnitTypeChanged -= OnSelectedUnitTypeChanged;
            }
            // This stays null when entry failed on the unit-type check, because the display is
            // assigned only after that check.
            if (_targetArmoryAbilityDisplay != null)
            {
                _targetArmoryAbilityDisplay.ChangeClicked -= OnAbilityClickSuccess;
            }
        }
    }
}
