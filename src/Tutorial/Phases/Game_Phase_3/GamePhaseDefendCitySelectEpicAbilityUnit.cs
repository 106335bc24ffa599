/*
 * Guides the player to select the unit type that owns the epic ability, and succeeds when that
 * unit is selected or is already displayed. The pointer goes to the unit's button while the
 * ability row is hidden. When the row is shown for a different unit, the pointer goes to the side
 * tab instead. Both armory events stay subscribed until the listeners are cleared.
 */
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Units;
using RSG;

namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCitySelectEpicAbilityUnit : TutorialStepBehaviour
    {
        private Promise<StepResult> _promise;
        private ArmoryUnitButton _armoryUnitButton;
        private UnitType _targetUnitType;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            ArmoryUiManager.instance.SelectedUnitTypeChanged += OnSelectedUnitTypeChanged;
            ArmoryUiManager.instance.AbilityButtonRowShown += OnAbilityButtonRowShown;
            // The target unit type comes from the epic ability metadata, and the armory button is
            // looked up by that type.
            _targetUnitType = TutorialFlowManager.instance.TutorialDataManager.AvailableEpicAbilityMetadata.UnitType;
            _armoryUnitButton = ArmoryUiManager.instance.ArmoryUnitButtonRow.GetBaseArmoryButton(_targetUnitType) as ArmoryUnitButton;
            TryActivatePointerOnEpicAbilityUnit();
            return _promise;
        }

        private void TryActivatePointerOnEpicAbilityUnit()
        {
            // A pointer is shown only when the button exists and another unit is displayed. If the
            // button is missing, or the target is already displayed, the step succeeds at once.
            if (_armoryUnitButton != null && _targetUnitType != ArmoryUiManager.instance.CurrentDisplayedUnitType)
            {
                TutorialUiPointers.instance.ActivateUiPointer(_armoryUnitButton.RectTransform, HandpointerAnimationType.Click);
            }
            else
            {
                _promise.Resolve(StepResult.Success);
            }
        }

        private void OnAbilityButtonRowShown(bool isShown)
        {
            // Hiding the row re-runs the pointer check, which can also resolve the step when the
            // target unit is already displayed.
            if (!isShown)
            {
                TryActivatePointerOnEpicAbilityUnit();
            }
            else if (_targetUnitType != ArmoryUiManager.instance.CurrentDisplayedUnitType)
            {
                TutorialUiPointers.instance.ActivateUiPointer(ArmoryUiManager.instance.SideTabRectTransform, HandpointerAnimationType.Click);
            }
        }

        private void OnSelectedUnitTypeChanged(UnitType type, UnitEquippedItems unitEquippedItems)
        {
            // Selecting any other unit type is ignored, and the player keeps being guided.
            if(type != _targetUnitType) return;
            _promise.Resolve(StepResult.Success);
        }

        protected override void OnStepExitSuccess(){}

        protected override void OnStepExitFailed(){}

        protected override void OnStepUpdate(){}

        protected override void ClearEventsListeners()
        {
            // If the manager is already gone at teardown, both unsubscribes are skipped.
            if (ArmoryUiManager.instance == null) return;
            ArmoryUiManager.instance.SelectedUnitTypeChanged -= OnSelectedUnitTypeChanged;
            ArmoryUiManager.instance.AbilityButtonRowShown -= OnAbilityButtonRowShown;
        }
    }
}
