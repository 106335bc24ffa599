using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Messages;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.StateMachine.States;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using RSG;
using UnityEngine;
using UnityEngine.Networking;
using Gizmos = UnityEngine.Gizmos;
using Time = UnityEngine.Time;

public class UnitSelectionControllerServer : Assets.Scripts.Player.BaseUnitSelectionController
{

    /// <summary>
    ///     Factor by which the spawn is delayed beyond our respawn timer
    /// </summary>
    private const float DELAYED_SPAWN_TIME_BUFFER_PERCENT = 1.05f;

    /// <summary>
    ///     Maximum number of suggestions to show
    /// </summary>
    private const int MAX_SUGGESTIONS_TO_SHOW = 3;

    /// <summary>
    ///     True if this unit is in the process of spawning
    /// </summary>
    private bool _isChoosingUnit;

    /// <summary>
    /// Coroutine for auto selection
    /// </summary>
    private IEnumerator _autoSelectCoroutine;

    /// <summary>
    /// Monster type for auto selection
    /// </summary>
    private UnitType _autoSelectMonsterType;

    /// <summary>
    /// Selection set by the client as an override
    /// </summary>
    private UnitEquippedItems _selectedUnitData;

    /// <summary>
    ///     When was the last time we showed the user the selection screen
    /// </summary>
    public float TimeStartedChoosingUnit { get; private set; }

    /// <summary>
    ///     True if the user is in the process of choosing a unit
    /// </summary>
    public bool IsChoosingUnit
    {
        get { return _isChoosingUnit; }
        protected set
        {
            if (value)
                TimeStartedChoosingUnit = Time.time;
            _isChoosingUnit = value;
        }
    }

    public UnitEquippedItems LastChosenUnitData
    {
        get;
        protected set;
    }

    /// <summary>
    ///     Called on the server when the unit dies.  Army units are auto
    ///     respawned while the game is running.
    /// </summary>
    protected virtual void UnitDiedOnServer(Damageable damageable)
    {
        // The unit may have already been destroyed
        if (!this || LastChosenUnitData.UnitType.IsUnitTypeMonster() || CobraStateMachine.Instance.GameState != GameStateType.Running)
            return;

        StartCoroutine(TryAutoRespawn());
    }

    /// <summary>
    /// Attempts to auto respawn with the last chosen unit.
    /// </summary>
    /// <returns>Enumerator</returns>
    protected virtual IEnumerator TryAutoRespawn()
    {
        // Wait the penalty respawn time, for both human and AI
        yield return new WaitForSeconds(MonoSingleton<GlobalConfigManager>.instance.PlayerRespawnTime);

        // Rechecked after the wait, because the state, the choosing flag or a living unit may have
        // changed in the meantime.
        if (!CanSpawnUnitForPlayer())
            yield break;

        InternalSpawnUnit(LastChosenUnitData);
    }

    /// <summary>
    ///     The time which must pass before we may spawn
    /// </summary>
    private float GetTimeToSpawn()
    {
        // If we are choosing at the start of the game we can spawn when the time is done
        if (CobraStateMachine.Instance.GameState == GameStateType.UnitSelection)
            return Mathf.Max(GameUnitSelectionState.UnitSelectionUnlockTime - Time.time, 0);

        return Mathf.Max(PlayerController.ServerController.LastUnitDiedTime + MonoSingleton<GlobalConfigManager>.instance.PlayerRespawnTime - Time.time, 0);
    }

    /// <summary>
    ///     Returns true if we can currently select a unit.  If true, the
    ///     game's state is correct, and we're not in the middle of currently
    ///     selecting a unit.
    /// </summary>
    protected bool CanSelectUnit(bool logWarnings = false)
    {
        if (!CobraStateMachine.Instance.GameState.IsCanSelectUnitState())
            return false;

        if (!PlayerController.ServerController.IsLoggedIn)
        {
            if (logWarnings)
                Debug.LogWarning("Tried to show unit selection screen to player who hadn't logged in.", gameObject);

            return false;
        }

        if (gameObject == null)
        {
            Debug.LogError("UnitSelectionControllerServer gameObject is null");
            return false;
        }

        return true;
    }

    /// <summary>
    ///     Respawn after the specified amount of time has elapsed, contingent
    ///     upon the game's state.
    /// </summary>
    protected virtual IEnumerator SpawnSelectionUnit(UnitEquippedItems unitSelectionData)
    {
        // Waits 5% past the computed time, so 10s becomes 10.5s and the spawn lands after the
        // unlock time.
        float delay = GetTimeToSpawn() * DELAYED_SPAWN_TIME_BUFFER_PERCENT;

        yield return new WaitForSeconds(delay);
        if (!CanSpawnUnitForPlayer())
            yield break;

        InternalSpawnUnit(unitSelectionData);
    }

    /// <summary>
    ///     Internally spawns a unit on the server and binds to onDestroyed
    /// </summary>
    protected virtual void InternalSpawnUnit(UnitEquippedItems unitSelectionData)
    {
        // Subscribing to Died on each spawned unit is what drives the auto-respawn loop.
        PlayerController.ServerController.SpawnUnit(unitSelectionData).Done(baseUnit => { baseUnit.Damageable.Died += UnitDiedOnServer; });
    }

    /// <summary>
    ///     Returns true if we should be respawning because the game state
    ///     allows it.
    /// </summary>
    protected bool CanSpawnUnitForPlayer()
    {
        // Blocks spawning while the screen is open or while a living unit already exists, which
        // prevents duplicate units.
        if (CobraStateMachine.Instance.GameState != GameStateType.Running || IsChoosingUnit || (PlayerController.Unit && PlayerController.Unit.Damageable.IsAlive))
            return false;

        return true;
    }

    /// <summary>
    ///     For server use only. Send the client details that let him know he
    ///     needs to choose a unit.
    /// </summary>
    public virtual void InternalTryShowUnitSelectionToClient()
    {
        if (!CanSelectUnit(true))
            return;

        // Cancels pending spawn, respawn and auto-select coroutines, so an older choice cannot
        // spawn after the new screen opens.
        StopAllCoroutines();
        IsChoosingUnit = true;

        var respawnTime = GetTimeToSpawn();
        var showScreenMessage = new ShowUnitSelectionScreenMessage
        {
            ServerTimestamp = NetworkTransport.GetNetworkTimestamp(),
            ScreenDuration = respawnTime,
            IsMonsterSelection = IsSelectingMonster
        };

        connectionToClient.SendByChannel((short)50, showScreenMessage, 4);

        // Only monster selection times out into an auto-pick. Army players stay on the screen
        // until they choose.
        if (IsSelectingMonster)
        {
            _autoSelectCoroutine = AutoSelectUnitAfterTimeout();
            StartCoroutine(_autoSelectCoroutine);
        }
    }

    /// <summary>
    /// Auto selects a unit after the selection screen times out
    /// </summary>
    private IEnumerator AutoSelectUnitAfterTimeout()
    {
        // GetTimeToSpawn is sampled again here rather than reusing the duration that was sent to
        // the client.
        yield return new WaitForSeconds(GetTimeToSpawn());

        if (IsChoosingUnit)
            SelectUnitType(_selectedUnitData);

        _autoSelectCoroutine = null;
    }

    /// <summary>
    /// Gets the monster that should be auto selected
    /// </summary>
    protected UnitEquippedItems GetAutoSelectMonsterType()
    {
        // Prefers a random monster that no other monster player last chose. It falls back to the
        // configured type when none are free or nobody has chosen yet.
        List<PlayerControllerServer> controllers = MonsterSpawnManager.Instance.AllMonsterPlayerControllersServer;
        List<UnitType> allLastChosen = new List<UnitType>();
        foreach (var controller in controllers)
        {
            UnitEquippedItems lastChosenData = controller.UnitSelectionControllerServer.LastChosenUnitData;
            if (lastChosenData != null)
                allLastChosen.Add(lastChosenData.UnitType);
        }

        if (allLastChosen.Count > 0)
        {
            List<UnitType> selectableMonsters = new List<UnitType>();
            foreach (var selectableType in UnitSelectionManager.SelectableMonsterUnitTypes)
                selectableMonsters.Add(selectableType);

            for (int i = selectableMonsters.Count - 1; i >= 0; i--)
            {
                var selectableMonster = selectableMonsters[i];
                if (allLastChosen.Contains(selectableMonster))
                {
                    selectableMonsters.RemoveAt(i);
                    continue;
                }
            }

            if (selectableMonsters.Count > 0)
            {
                return new UnitEquippedItems
                {
                    UnitType = selectableMonsters[UnityEngine.Random.Range(0, selectableMonsters.Count)]
                };
            }
        }

        return new UnitEquippedItems
        {
            UnitType = _autoSelectMonsterType
        };
    }

    /// <summary>
    /// Override the selected unit
    /// </summary>
    private void OverrideSelection(UnitEquippedItems unitSelectionData)
    {
        _selectedUnitData = unitSelectionData;
    }

    /// <summary>
    ///     Client can send a request to spawn a particular unit on the server.
    ///     If this unit failed, the player will be booted back to the selection
    ///     screen.
    /// </summary>
    protected void SelectUnitType(UnitEquippedItems unitSelectionData)
    {
        if (unitSelectionData == null)
        {
            if (IsSelectingMonster)
            {
                unitSelectionData = GetAutoSelectMonsterType();
            }
            else
            {
                // A null army choice sends the player back to the selection screen rather than
                // spawning anything.
                TryShowUnitSelectionToClient();

                Debug.LogError("Unit selected null army type!");
                return;
            }
        }

        // Stops the timeout, so an explicit choice and the auto-pick cannot both spawn.
        if (_autoSelectCoroutine != null)
        {
            StopCoroutine(_autoSelectCoroutine);
            _autoSelectCoroutine = null;
        }

        if (!CanSelectUnit(true))
            return;

        if (!PlayerController.ServerController.ValidateEquippedItemsSelection(unitSelectionData))
        {
            if (IsSelectingMonster)
            {
                // A monster choice that fails validation keeps its type when that type is a
                // monster, otherwise Bruiser, and its abilities are dropped to one empty slot.
                UnitType monsterType = unitSelectionData != null && unitSelectionData.UnitType.IsUnitTypeMonster() ? unitSelectionData.UnitType : UnitType.Bruiser;
                unitSelectionData = new UnitEquippedItems(monsterType, new AbilityType[1]);
            }
            else
            {
                TryShowUnitSelectionToClient();
                return;
            }
        }

        LastChosenUnitData = unitSelectionData;
        // Clears pending coroutines before the new spawn coroutine starts, so only the latest
        // choice spawns.
        StopAllCoroutines();
        IsChoosingUnit = false;

        TrySendGameStartingMessage(LastChosenUnitData.UnitType);
        StartCoroutine(SpawnSelectionUnit(unitSelectionData));
    }

    /// <summary>
    ///     Tries to show the unit selection screen to all the players
    /// </summary>
    public static void TryShowRoundStartUnitSelectionToAllPlayers()
    {
        foreach (var serverPlayer in ServerPlayerManager.AllPlayers)
        {
            if (!serverPlayer.UnitSelectionControllerServer.CanSelectUnit(false))
                continue;

            serverPlayer.UnitSelectionControllerServer.InternalTryShowUnitSelectionToClient();
        }
    }

    public static void TryShowUnitSelectionToArmyUnits()
    {
        var allUnitSelectionControllersServer = Object.FindObjectsOfType<UnitSelectionControllerServer>();
        foreach (var unitSelectionControllerServer in allUnitSelectionControllersServer)
        {
            if (unitSelectionControllerServer.IsSelectingMonster)
                continue;

            unitSelectionControllerServer.TryShowUnitSelectionToClient();
        }
    }

    public void TryShowUnitSelectionToClient()
    {
        InternalTryShowUnitSelectionToClient();
    }

    public IEnumerator TryShowUnitSelectionToClientDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        TryShowUnitSelectionToClient();
    }


    #region Client Commands

    public void CmdSendSelection(UnitType selectedUnitType, byte[] abilities)
    {
        SelectUnitType(new UnitEquippedItems(selectedUnitType, abilities));
    }

    public void CmdOverrideSelection(UnitType selectedUnitType, byte[] abilities)
    {
        OverrideSelection(new UnitEquippedItems(selectedUnitType, abilities));
    }

    #endregion

    public virtual void SpawnUnit(UnitEquippedItems unitSelectionData, Vector3? position=null)
    {
        PlayerController.ServerController.SpawnUnit(unitSelectionData, position).Done(baseUnit => { baseUnit.Damageable.Died += UnitDiedOnServer; });
    }

    /// <summary>
    /// Sends the time remaining message to the player
    /// </summary>
    /// <param name="unitType"></param>
    public virtual void TrySendGameStartingMessage(UnitType unitType)
    {
        // The countdown is sent only during the start-of-game selection and only while time
        // remains.
        float timeToSpawn = GetTimeToSpawn();
        if (timeToSpawn <= 0)
            return;

        if (CobraStateMachine.Instance.GameState != GameStateType.UnitSelection)
            return;

        GameStartingMessage message = new GameStartingMessage((short)unitType, timeToSpawn, NetworkTransport.GetNetworkTimestamp());
        connectionToClient.SendByChannel((short)51, message, 4);
    }

    public virtual void SetAutoSelectMonsterType(UnitType monsterType)
    {
        _autoSelectMonsterType = monsterType;
    }
    public void CmdRequestUnitSpawn()
    {
        if (!CanSelectUnit())
            return;

        TryShowUnitSelectionToClient();
    }
}
