/*
 * Runs the unit selection screen. It builds one button per selectable army or monster unit type,
 * tracks the chosen type and sends it to the local player's selection controller on confirm. It
 * also shows a game-starting countdown. Buttons report clicks back through SelectUnitType, which
 * keeps one button marked selected. Static game-state and local-spawn events, subscribed in
 * InternalInit and removed in InternalOnDestroy, hide the screen or the countdown.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Messages;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.UI;

public class UnitSelectionUIController : MonoSingleton<UnitSelectionUIController>
{
    [SerializeField]
    private GameObject _container = null;

    [SerializeField]
    private UnitSelectionButtonController _unitSelectionButtonPrefab = null;

    [SerializeField]
    private GridLayoutGroup _unitGridLayoutGroup = null;

    [SerializeField]
    private GameObject _gameStartingContainer;

    [SerializeField]
    private TimerText _gameStartingTimer;

    [SerializeField]
    private Text _gameStartingText;

    [SerializeField]
    private Toggle _monsterOverrideToggle;

    private const string UNIT_AVATAR_SPRITES_PATH = "UI/Textures/Units/"; 
    /// <summary>
    /// Last button marked selected; it can refer to a button destroyed by a later ShowScreen.
    /// </summary>
    private UnitSelectionButtonController _selectedButtonController;
    private UnitType _selectedUnitType;
    private List<UnitSelectionButtonController> _unitSelectionButtonControllers;
    private UnitType[] _selectableUnitTypes;
    /// <summary>
    /// Set by ShowScreen; only a monster selection screen is hidden when the local unit spawns.
    /// </summary>
    private bool _isSelectingMonster;

    protected override void InternalInit()
    {
        CobraStateMachine.GameStateChanged += GameFlowManagerOnGameStateChanged;
        PlayerControllerClient.LocalUnitSpawned += PlayerControllerClientOnLocalUnitSpawned;
    }

    protected override void InternalOnDestroy()
    {
        CobraStateMachine.GameStateChanged -= GameFlowManagerOnGameStateChanged;
        PlayerControllerClient.LocalUnitSpawned -= PlayerControllerClientOnLocalUnitSpawned;
    }

    private void PlayerControllerClientOnLocalUnitSpawned()
    {
        if (!_isSelectingMonster)
        {
            return;
        }

        SetVisibility(false);
    }

    private void GameFlowManagerOnGameStateChanged(GameStateType gameStateType)
    {
        switch (gameStateType)
        {
            // Server start and round end hide the screen; entering Running hides only the
            // countdown.
            case GameStateType.StartingGameServer:
            case GameStateType.RoundOver:
                SetVisibility(false);
                break;
            case GameStateType.Running:
                _gameStartingContainer.SetActive(false);
                break;
        }
    }

    public void ShowScreen(ShowUnitSelectionScreenMessage showUnitSelectionScreenMessage,
        bool isMonsterSelection = false)
    {
        _isSelectingMonster = isMonsterSelection;
        // Old buttons are removed before new ones are built, so repeated calls don't stack
        // buttons.
        DeleteExistingButtons();
        SetupSelectionButtons(showUnitSelectionScreenMessage, isMonsterSelection);
        SetVisibility(true);
    }

    private void SetupSelectionButtons(ShowUnitSelectionScreenMessage showUnitSelectionScreenMessage, bool isMonsterSelection)
    {
        _unitSelectionButtonControllers = new List<UnitSelectionButtonController>();
        _selectableUnitTypes = !isMonsterSelection
            ? UnitSelectionManager.SelectableArmyUnitTypes
            : UnitSelectionManager.SelectableMonsterUnitTypes;

        for (int i = 0; i < _selectableUnitTypes.Length; i++)
        {
            var newButton = Instantiate(_unitSelectionButtonPrefab);
            _unitSelectionButtonControllers.Add(newButton);
            // ReSharper disable once PossibleNullReferenceException
            newButton.transform.SetParent(_unitGridLayoutGroup.transform, false);
            var unitType = _selectableUnitTypes[i];
            // Same object as newButton, since it was just added at index i of a fresh list.
            var buttonController = _unitSelectionButtonControllers[i];
            var name = unitType.ToString();
            // The portrait path uses the lowercase enum name, so a type named Scout would load
            // UI/Textures/Units/scout; a missing sprite leaves the portrait without a sprite.
            var sprite = Resources.Load<Sprite>(UNIT_AVATAR_SPRITES_PATH + name.ToLower());
            buttonController.SetUnitButton(name, unitType, sprite, SelectUnitType);

            // Whichever default, army or monster, is in the list becomes selected; if neither is,
            // no button is selected and the previously chosen type is kept.
            if (unitType == UnitSelectionManager.DefaultArmyUnitType)
            {
                SelectUnitType(buttonController, UnitSelectionManager.DefaultArmyUnitType);
            }
            if (unitType == UnitSelectionManager.DefaultMonsterUnitType)
            {
                SelectUnitType(buttonController, UnitSelectionManager.DefaultMonsterUnitType);
            }
        }
    }

    private void DeleteExistingButtons()
    {
        if (_unitSelectionButtonControllers == null)
        {
            return;
        }
        while (_unitSelectionButtonControllers.Count > 0)
        {
            var removedElement = _unitSelectionButtonControllers[0];
            _unitSelectionButtonControllers.RemoveAt(0);
            // Removing from the front until the list is empty both destroys every button and
            // clears the list.
            Destroy(removedElement.gameObject);
        }
    }

    public void SelectedButtonClicked()
    {
        // Confirmation is ignored while the client is loading a segment.
        if (NetworkedSegmentManager.Instance.IsClientLoadingSegment)
        {
            return;
        }

        var localPlayerController = PlayerControllerClient.Me;
        if (!localPlayerController)
        {
            Debug.LogError("No local player controller found!");
            return;
        }

        // apply the toggle state
        if (_monsterOverrideToggle.isOn)
        {
            // The override is sent before the unit selection.
            localPlayerController.UnitSelectionControllerClient.SetMonsterOverride();
        }

        localPlayerController.UnitSelectionControllerClient.SelectUnit(_selectedUnitType, null);
        SetVisibility(false);
    }

    public void SetVisibility(bool show)
    {
        if (_container == null)
        {
            Debug.LogError("Container is not set in UnitSelectionUIController");
            return;
        }

        _container.SetActive(show);
    }

    private void SelectUnitType(UnitSelectionButtonController unitSelectionButtonController, UnitType selectedUnitType)
    {
        _selectedUnitType = selectedUnitType;
        // Unity's bool test is false for a destroyed object, so a button left over from an earlier
        // screen is skipped.
        if (_selectedButtonController)
        {
            _selectedButtonController.IsSelected = false;
        }
        _selectedButtonController = unitSelectionButtonController;
        unitSelectionButtonController.IsSelected = true;
    }

    public void ShowGameStarting(GameStartingMessage message)
    {
        _gameStartingContainer.SetActive(true);
        // E.g. a unit type named Scout gives "STARTING GAME AS SCOUT IN:".
        _gameStartingText.text = string.Format("STARTING GAME AS {0} IN:", message.UnitType.ToString().ToUpper());
        // The countdown hides its own container when it reaches zero; entering Running also hides
        // it.
        _gameStartingTimer.StartCountdown(message.Time, () => { _gameStartingContainer.SetActive(false); });
    }
}
