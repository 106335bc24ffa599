/*
 * Runs the tutorial step that asks the player to pick the helicopter in the armory. OnStepEnter
 * spawns a hidden dummy monster, asks the server controller to show unit selection, and subscribes
 * to three armory events. The step's outcome is the promise created there. The visibility and
 * displayed-unit handlers move a hand pointer between the helicopter button and the Select button,
 * and Select is usable only while the helicopter is displayed. Selecting a unit resolves Success
 * once the camera's cinematic state completes.
 */
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using RSG;
using System;
using UnityEngine;

/// <summary>
/// "Once at the island, select the helicopter. We can launch the assault from it."
/// Added manual [RangeAttribute(x,y)] to change value of _monsterHealth (Inspector - TutorialFlowManager - Script Phases - Helicopter - Spawn Dummy Monster - Monster Health)
/// Added manual [RangeAttribute(x,y)] to change value of _monsterMovementMultiplier (Inspector - TutorialFlowManager - Script Phases - Helicopter - Spawn Dummy Monster - Monster Movement Multiplier)
/// </summary>
namespace Tutorial.Phases.Game_Phase_2
{
    public class GamePhaseHelicopterPromptUnitSelectionAndSelectHelicopter : TutorialStepBehaviour
    {
        private const UnitType SELECTABLE_UNIT = UnitType.Helicopter;

        /// <summary>
        /// Created fresh in each OnStepEnter. Every handler resolves or rejects this instance, so
        /// the handlers rely on OnStepEnter having run first.
        /// </summary>
        private Promise<StepResult> _promise;

        [Range(50, 150), SerializeField, Tooltip("The amount of health the dummy monster should have")]
        private float _monsterHealth = 100;

        [Range(1, 3), SerializeField, Tooltip("Dummy monster base movement multiplier")]
        private float _monsterMovementMultiplier = 2;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            // Spawned before the armory opens. Later steps in this document take
            // UnitManager.MonsterUnits[0] as the dummy monster.
            SpawnDummyMonster();
            ShowUnitSelection();

            return _promise;
        }

        private void ShowUnitSelection()
        {
            PlayerControllerClient.Me.ServerController.UnitSelectionControllerServer.TryShowUnitSelectionToClient();

            // Subscribed after the show request. ClearEventsListeners removes exactly these three
            // handlers.
            ArmoryUiManager.instance.VisibilityChanged += OnArmoryVisibilityChanged;
            ArmoryUiManager.instance.SelectedUnitTypeChanged += OnSelectedUnitChanged;
            ArmoryUiManager.instance.UnitSelected += OnUnitSelected;
        }

        private void SpawnDummyMonster()
        {
            BaseUnit dummyMonster = TutorialUtil.SpawnDummyUnit(UnitType.DummyMonster);

            dummyMonster.OverrideBaseMovementSpeedMultiplier(_monsterMovementMultiplier);

            // Health comes from the inspector field, ranged 50 to 150. The monster stays hidden
            // until the mini-map step in this document makes it visible.
            dummyMonster.Damageable.InitDynamicLife(UnitMetaType.Army, _monsterHealth);
            dummyMonster.SetVisibility(isVisible: false);
        }

        private void OnArmoryVisibilityChanged(bool isVisible)
        {
            // Only the armory opening is handled. Closing it leaves the current pointer as it is.
            if (isVisible == false) { return; }

            ArmoryUiManager.instance.SetAbilityDisplayButtonsVisibility(false);
            UnitType? currentDisplayedUnitType = ArmoryUiManager.instance.CurrentDisplayedUnitType;

            // Example: if the armory opens showing the soldier, the pointer goes to the helicopter
            // button and Select is disabled. If it opens on the helicopter, Select is enabled and
            // the pointer goes to it instead.
            if (currentDisplayedUnitType == UnitType.Helicopter && currentDisplayedUnitType.HasValue)
            {
                ActivatePointerOnSelectButton();
            }
            else
            {
                ActivatePointerOnUnit(UnitType.Helicopter);
            }
        }

        private void ActivatePointerOnUnit(UnitType unitType)
        {
            ArmoryUiManager.instance.SetSelectButtonInteractability(false);
            ArmoryUnitButton unitButton = ArmoryUiManager.instance.ArmoryUnitButtonRow.GetBaseArmoryButton(unitType) as ArmoryUnitButton;

            // The lookup uses 'as', so a button of another type also lands here, not only a
            // missing one.
            if (unitButton == null)
            {
                string errorMessage = String.Format("No unit button for UnitType: {0}", unitType);

                _promise.Reject(new Exception(errorMessage));
                Scenes.ReturnToPeloaderScene();
                return;
            }

            TutorialUiPointers.instance.ActivateUiPointer(unitButton.RectTransform, HandpointerAnimationType.Click);
        }

        private void ActivatePointerOnSelectButton()
        {
            ArmoryUiManager.instance.SetSelectButtonInteractability(true);
            TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.ArmorySelectButton);
        }

        private void OnSelectedUnitChanged(UnitType unitType, UnitEquippedItems equippedItems)
        {
            // Displayed-unit changes are ignored while the armory is hidden. Otherwise, any
            // non-helicopter choice sends the pointer back to the helicopter button.
            if (ArmoryUiManager.instance.IsVisible == false) { return; }

            if (unitType != UnitType.Helicopter)
            {
                ActivatePointerOnUnit(UnitType.Helicopter);
                return;
            }

            ActivatePointerOnSelectButton();
        }

        private void OnUnitSelected(UnitType unitType, UnitEquippedItems unitEquippedItems)
        {
            // unitType is not checked here. This relies on the other handlers, which disable
            // Select whenever another unit is displayed.
            CameraManager.instance.WaitForCinematicStateToComplete().Done(() =>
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
            ArmoryUiManager.instance.VisibilityChanged -= OnArmoryVisibilityChanged;
            ArmoryUiManager.instance.SelectedUnitTypeChanged -= OnSelectedUnitChanged;
            ArmoryUiManager.instance.UnitSelected -= OnUnitSelected;
        }
    }
}
