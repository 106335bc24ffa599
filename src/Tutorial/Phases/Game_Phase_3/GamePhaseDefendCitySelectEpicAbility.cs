/*
 * Points the player at the epic ability's button in the armory and waits for a unit selection that
 * carries that ability. The step fails straight away unless the armory is in ability selection. It
 * also fails if the ability button row is hidden or its display switches. A selected-unit change
 * succeeds when the unit's equipped abilities include the epic ability's Id.
 */
using System.Linq;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using RSG;

namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCitySelectEpicAbility : TutorialStepBehaviour
    {
        private DynamicAbilityMetadata _epicAbility;
        private Promise<StepResult> _promise;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            if (!ArmoryUiManager.instance.IsAbilitySelection)
            {
                // Entry fails right away, and no listeners are attached, because ability selection
                // is not active.
                _promise.Resolve(StepResult.Fail);
                return _promise;
            }

            ArmoryUiManager.instance.AbilityButtonRowShown += OnAbilityButtonRowShown;
            ArmoryUiManager.instance.AbilityButtonRowDisplaySwitched += OnAbilityButtonRowDisplaySwitched;
            ArmoryUiManager.instance.SelectedUnitTypeChanged += OnSelectedUnitTypeChanged;
            _epicAbility = TutorialFlowManager.instance.TutorialDataManager.AvailableEpicAbilityMetadata;
            // The cast yields null if the button is missing or is not an ArmoryAbilityButton. In
            // that case no pointer is shown, but the listeners stay attached.
            var tutorialAbilityButton = ArmoryUiManager.instance.ArmoryAbilityButtonRow.GetBaseArmoryButton(_epicAbility.Id) as ArmoryAbilityButton;
            if (tutorialAbilityButton != null)
            {
                TutorialUiPointers.instance.ActivateUiPointer(tutorialAbilityButton.RectTransform, HandpointerAnimationType.Click);
            }

            return _promise;
        }

        private void OnSelectedUnitTypeChanged(UnitType unitType, UnitEquippedItems unitEquippedItems)
        {
            // Null equipped items count as success. Only a non-null set that lacks the epic
            // ability's Id is ignored.
            if (unitEquippedItems != null && !unitEquippedItems.Abilities.Contains(_epicAbility.Id)) return;
            _promise.Resolve(StepResult.Success);
        }

        private void OnAbilityButtonRowDisplaySwitched(byte slot)
        {
            // A display switch on any slot fails the step.
            _promise.Resolve(StepResult.Fail);
        }
        private void OnAbilityButtonRowShown(bool isVisible)
        {
            // Only hiding the row fails the step; showing it is ignored.
            if(isVisible) return;
            _promise.Resolve(StepResult.Fail);
        }

        protected override void OnStepExitSuccess(){}

        protected override void OnStepExitFailed(){}

        protected override void OnStepUpdate(){}

        protected override void ClearEventsListeners()
        {
            // If the manager is already gone, none of the three handlers are removed.
            if (ArmoryUiManager.instance == null) return;
            ArmoryUiManager.instance.AbilityButtonRowShown -= OnAbilityButtonRowShown;
            ArmoryUiManager.instance.AbilityButtonRowDisplaySwitched -= OnAbilityButtonRowDisplaySwitched;
            ArmoryUiManager.instance.SelectedUnitTypeChanged -= OnSelectedUnitTypeChanged;
        }
    }
}
