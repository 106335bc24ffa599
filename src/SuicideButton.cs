/*
 * Shows a button that lets the local player ask to change unit, visible only for army units and
 * never while _shouldDisplay is false. It listens to static PlayerControllerClient events. When a
 * local unit spawns, visibility follows whether that unit is a monster; once the local controller
 * is assigned, each unit selection sets visibility from whether the selected type is an army type.
 * A click checks client state again before calling CallCmdChangeUnit through the server
 * controller's owning proxy.
 */
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using UnityEngine;

public class SuicideButton : MonoBehaviour
{
    private bool _shouldDisplay = true;
    
    /// <summary>
    /// The handlers stay subscribed to static events while the GameObject is inactive, which is how
    /// the button can switch itself back on after hiding itself here.
    /// </summary>
    private void Awake()
    {
        PlayerControllerClient.LocalUnitSpawned += PlayerControllerClientOnLocalUnitSpawned;
        PlayerControllerClient.LocalPlayerControllerAssigned += OnLocalPlayerControllerAssigned;

        InternalSetActive(false);
    }

    private void OnLocalPlayerControllerAssigned()
    {
        PlayerControllerClient.Me.UnitSelectionControllerClient.SelectedUnit += OnSelectedUnit;
    }

    private void OnSelectedUnit(UnitType unitType)
    {
        InternalSetActive(unitType.IsArmyUnitType());
    }

    /// <summary>
    /// Unsubscribing keeps the static events from calling into this destroyed component; the
    /// selection event is only removed when a local controller exists.
    /// </summary>
    private void OnDestroy()
    {
        PlayerControllerClient.LocalUnitSpawned -= PlayerControllerClientOnLocalUnitSpawned;
        PlayerControllerClient.LocalPlayerControllerAssigned -= OnLocalPlayerControllerAssigned;

        if (PlayerControllerClient.Me != null)
        {
            PlayerControllerClient.Me.UnitSelectionControllerClient.SelectedUnit -= OnSelectedUnit;
        }
    }

    private void PlayerControllerClientOnLocalUnitSpawned()
    {
        InternalSetActive(!PlayerControllerClient.Me.Unit.IsMonster);
    }

    private void InternalSetActive(bool isActive)
    {
        gameObject.SetActive(isActive && _shouldDisplay);
    }

    /// <summary>
    /// Passing true shows the button at once, whatever unit is current; passing false hides it and
    /// keeps later events from showing it.
    /// </summary>
    public void SetShouldDisplay(bool shouldDisplay)
    {
        _shouldDisplay = shouldDisplay;
        InternalSetActive(_shouldDisplay);
    }

    public void Clicked()
    {
        // Nothing is sent when not running as a client, when there is no local controller, or when
        // the last chosen unit type is a monster.
        if (!WelrenexNetworkManager.IsClient || PlayerControllerClient.Me == null || PlayerControllerClient.Me.UnitSelectionControllerClient.LastChosenUnitData.UnitType.IsUnitTypeMonster())
        {
            return;
        }

        PlayerControllerClient.Me.ServerController.OwningProxy.CallCmdChangeUnit();
    }
}
