/*
 * Lets a player leave their unit to man a mountable unit and get back out. The client methods only
 * forward requests through the player's OwningProxy. The server methods check the request, then
 * swap units: entering kills and network-destroys the player's unit and spawns a gunner of the
 * mount's GunnerUnitType, and leaving destroys the gunner and respawns the saved equipment.
 * IsMounting is true during each swap. The saved equipment and position offset are stored in
 * fields at entry and read at exit, so leaving depends on an earlier entry on this component.
 */
using System;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units;
using Assets.Scripts.Units.Network;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;

public class PlayerNetworkMountableUnitControls : NetworkBehaviour {

    public event Action<BaseUnit, BaseNetworkedMountableUnit> EnteredMountableUnit;
    public event Action<BaseUnit, BaseNetworkedMountableUnit> ExitedMountableUnit;

    /// <summary>
    /// Greatest distance between the player's unit and a mount for entry to be accepted.
    /// </summary>
    public float DetectionRadius = 10f;

    public bool IsMounting {
        get; private set;
    }

    /// <summary>
    /// Gunner position minus the entering unit's position at entry; null until the first entry.
    /// </summary>
    private Vector3? _relativeEnteringPosition;
    private BasePlayerController _playerController;
    /// <summary>
    /// Equipment of the unit that entered, used to respawn it when leaving.
    /// </summary>
    private UnitEquippedItems _mountedUnitEquippedItems;

    public BasePlayerController PlayerController {
        get {
            return _playerController;
        }
    }

    private void Awake() {
        _playerController = GetComponent<BasePlayerController>();
        if (_playerController == null) {
            Debug.LogError("No player controller was found", gameObject);
            Destroy(this);
        }
    }

    [Client]
    public void TryEnterMountableUnit(uint mountableUnitNetId) {
        if (!NetworkClient.active) {
            Debug.LogWarning("[Client] function 'System.Void PlayerNetworkMountableUnitControls::TryEnterMountableUnit(System.UInt32)' called on server");
            return;
        }

        // Net id 0 is Unity's invalid instance id, so no request is sent.
        if (mountableUnitNetId == 0) {
            return;
        }
        PlayerController.OwningProxy.CallCmdParseEnterMountableUnitRequest(mountableUnitNetId);
    }

    [Client]
    public void TryLeaveMountableUnit(UnitType type) {
        if (!NetworkClient.active) {
            Debug.LogWarning("[Client] function 'System.Void PlayerNetworkMountableUnitControls::TryLeaveMountableUnit(Assets.Scripts.Units.UnitType)' called on server");
            return;
        }

        // Only gunner unit types may ask to leave.
        if (type != UnitType.GatlingTurretGunner && type != UnitType.HumveeGunner) { return; }

        PlayerController.OwningProxy.CallCmdParseLeaveMountableUnitRequest();
    }

    [Server]
    public void EnterMountableUnitRequest(uint mountableUnitNetId) {
        if (!NetworkServer.active) {
            Debug.LogWarning("[Server] function 'System.Void PlayerNetworkMountableUnitControls::EnterMountableUnitRequest(System.UInt32)' called on client");
            return;
        }

        // A dead player unit cannot mount anything.
        if (!_playerController.ServerController.Unit.Damageable.IsAlive) { return; }

        var mountableUnitNetIdObj = NetworkServer.FindLocalObject(new NetworkInstanceId(mountableUnitNetId));
        if (mountableUnitNetIdObj == null) {
            Debug.LogWarning("Couldn't find mountable unit to enter");
            return;
        }

        var mountableUnit = mountableUnitNetIdObj.GetComponent<BaseNetworkedMountableUnit>();
        if (mountableUnit == null) {
            Debug.LogWarning("received net id for non-mountable unit: " + mountableUnitNetIdObj.name);
            return;
        }

        // The mount must be alive and not already occupied.
        if (!mountableUnit.Damageable.IsAlive || !mountableUnit.IsFree) { return; }

        var distance = mountableUnitNetIdObj.transform.position - _playerController.ServerController.Unit.transform.position;
        // For example, a mount 12 units away is refused with the default radius of 10.
        if (distance.magnitude > DetectionRadius) { return; }

        IsMounting = true;

        var unit = _playerController.ServerController.Unit;
        // The equipment is saved before the unit is destroyed, so the same loadout can be
        // respawned on exit.
        _mountedUnitEquippedItems = unit.UnitEquippedItems;
        // The event fires before the unit is destroyed, so handlers still see it.
        EnteredMountableUnit.SafeInvoke(unit, mountableUnit);

        // The position is read before destruction for the offset calculation below.
        var entringUnitPos = unit.transform.position;

        // Remove unit from game
        unit.Damageable.Kill(false);
        NetworkServer.Destroy(unit.gameObject);

        // Instantiate gunner
        _playerController.ServerController.UnitSelectionControllerServer.SpawnUnit(new UnitEquippedItems(mountableUnit.GunnerUnitType), mountableUnitNetIdObj.transform.position);

        // The new unit is read back from ServerController.Unit after SpawnUnit; the cast checks it
        // is a gunner.
        var gunner = _playerController.ServerController.Unit as BaseGunnerUnit;
        if (gunner == null) {
            IsMounting = false;
            Debug.LogError("Instansiated gunner, but couldn't find gunner class");
            return;
        }

        gunner.NetworkedGunnerUnit.SetAttachedUnitId(mountableUnitNetId);

        // For example, entering at (10,0,5) with the gunner at (12,0,5) stores (2,0,0). If the
        // gunner stands at (12,0,8) on exit, the player reappears at (10,0,8).
        _relativeEnteringPosition = gunner.transform.position - entringUnitPos;

        IsMounting = false;
    }

    [Server]
    public void LeaveMountableUnitRequest() {
        if (!NetworkServer.active) {
            Debug.LogWarning("[Server] function 'System.Void PlayerNetworkMountableUnitControls::LeaveMountableUnitRequest()' called on client");
            return;
        }

        
        var gunner = _playerController.ServerController.Unit as BaseGunnerUnit;
        // Leaving requires the current unit to be a gunner attached to a mount, with both alive.
        if (gunner == null || gunner.NetworkedMountableUnit == null || !gunner.Damageable.IsAlive || !gunner.NetworkedMountableUnit.Damageable.IsAlive) { return; }
    
        IsMounting = true;

        ExitedMountableUnit.SafeInvoke(gunner, gunner.NetworkedMountableUnit);

        // Input stays disabled for the respawn lock duration while the unit is swapped back.
        _playerController.ServerController.DisableInputHandling(_playerController.ServerController.RespawnInputLockDuration);

        // The mount is detached and marked free before the gunner is destroyed, so another player
        // can enter it.
        gunner.NetworkedMountableUnit.SetAttachedGunner(null);
        gunner.NetworkedMountableUnit.SetIsFree(true);

        Vector3 position;
        if (_relativeEnteringPosition.HasValue) {
            position = gunner.transform.position - _relativeEnteringPosition.Value;
        } else {
            position = gunner.transform.position;
        }

        // Remove unit from game
        gunner.Damageable.Kill(false);
        NetworkServer.Destroy(gunner.gameObject);

        // Respawns the equipment saved at entry at the offset position.
        _playerController.ServerController.UnitSelectionControllerServer.SpawnUnit(_mountedUnitEquippedItems, position);

        IsMounting = false;
    }
}
