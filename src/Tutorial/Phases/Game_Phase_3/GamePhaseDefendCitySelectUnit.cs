/*
 * Enables the armory select button, points at it, and succeeds once a unit is selected and the
 * camera's cinematic state has completed. When epic ability metadata exists, the step also watches
 * selected-unit changes. Switching to a unit whose equipped abilities lack that ability fails the
 * step. On failure the select button is disabled again.
 */
using System.Linq;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using RSG;

namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCitySelectUnit : TutorialStepBehaviour
    {
        private Promise<StepResult> _promise;
        private AbilityType _targetAbilityType;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            // The unit-type listener is attached only when epic ability metadata exists. Without
            // it, _targetAbilityType keeps its default value and unit changes are not watched.
            if (TutorialFlowManager.instance.TutorialDataManager.AvailableEpicAbilityMetadata != null)
            {
                _targetAbilityType = TutorialFlowManager.instance.TutorialDataManager.AvailableEpicAbilityMetadata.Id;
                ArmoryUiManager.instance.SelectedUnitTypeChanged += OnSelectedUnitTypeChanged;
            }
            ArmoryUiManager.instance.UnitSelected += OnUnitSelected;
            ArmoryUiManager.instance.SetSelectButtonInteractability(true);
            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.ArmorySelectButton, HandpointerAnimationType.Click);

            return _promise;
        }

        private void OnSelectedUnitTypeChanged(UnitType unitType, UnitEquippedItems unitEquippedItems)
        {
            // The step fails when the newly chosen unit's equipped abilities do not contain the
            // epic ability.
            if (unitEquippedItems.Abilities.Contains(_targetAbilityType)) return;
            _promise.Resolve(StepResult.Fail);
        }

        private void OnUnitSelected(UnitType unitType, UnitEquippedItems unitEquippedItems)
        {
            // Success waits for the camera cinematic to finish, so the next step starts after it.
            CameraManager.instance.WaitForCinematicStateToComplete().Done(() => { _promise.Resolve(StepResult.Success); });
        }

        protected override void OnStepExitSuccess(){}

        protected override void OnStepExitFailed()
        {
            // Only failure turns the select button off again; on success it stays interactable.
            ArmoryUiManager.instance.SetSelectButtonInteractability(false);
        }

        protected override void OnStepUpdate(){}

        protected override void ClearEventsListeners()
        {
            // If the manager is gone, both unsubscribes are skipped.
            if (ArmoryUiManager.instance == null) return;

            ArmoryUiManager.instance.SelectedUnitTypeChanged -= OnSelectedUnitTypeChanged;
            ArmoryUiManager.instance.UnitSelected -= OnUnitSelected;
        }
    }
}
