/*
 * Tracks which players control monsters on the server and reacts to their logins, deaths,
 * disconnects and revivals. SetupMonsterSelections fills the monster player list, first from
 * queued overrides and then from a longest-time selection manager. RegisterMonsterSpawn later
 * hooks each spawned monster's Died event, and both deaths and disconnects can end in an
 * alive-count check that raises AllMonstersDead when no monster is left alive. Alive counts come
 * from UnitManager.MonsterUnits, while the player list here still reaches dead bodies so they can
 * be revived. A static instance set in Awake and static helpers let other code query monster
 * positions, pick a target monster, and heal, teleport or protect the living ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.Managers.Interfaces;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units;
using MideRel.Extensions;
using Assets.Scripts.StateMachine;
using Assets.Scripts.StateMachine.States;
using Assets.Scripts.Types;
using UnityEngine.SceneManagement;

/// <summary>
/// This class manages Monsters
/// </summary>
public class MonsterSpawnManager : NetworkBehaviour
{
    /// <summary>
    /// Static fallback position returned by GetLastDeadOrAliveMonsterPosition when UnitManager
    /// holds no living monster; nothing in this class writes it.
    /// </summary>
    public static Vector3 LastMonsterDiedPosition;

    /// <summary>
    /// Set by the first Awake; any later instance destroys only its own component, so the first one
    /// stays reachable through Instance.
    /// </summary>
    private static MonsterSpawnManager _instance;

    /// <summary>
    /// Server-side list of the players picked as monsters, filled by SetupMonsterSelections, shrunk
    /// on disconnect and emptied by ClearMonsters. It keeps players whose monster has died, unlike
    /// UnitManager.MonsterUnits.
    /// </summary>
    private readonly List<PlayerControllerServer> _allMonsterPlayerControllersServer = new List<PlayerControllerServer>();

    /// <summary>
    /// Sentinel meaning no override is set, so MonsterAmount falls back to the serialized
    /// _monsterAmount.
    /// </summary>
    private const int DONT_OVERRIDE = -1;
    /// <summary>
    /// Static, so an override made through OverrideMonsterAmount applies to every instance until it
    /// is set back to DONT_OVERRIDE.
    /// </summary>
    private static int _monsterAmountOverride = DONT_OVERRIDE;

    /// <summary>
    /// Fraction of full health in the range 0 to 1, passed to MonsterDynamicLife once a revived
    /// monster has finished spawning.
    /// </summary>
    [Tooltip("Amount of health to spawn a revived monster with")]
    [Range(0, 1)]
    [SerializeField]
    private float _revivedMonsterRelativeHealth = 0.25f;

    /// <summary>
    /// Compared against ServerPlayerManager.PlayerCount on every login; HaveEnoughPlayers fires on
    /// each login once the count reaches this value, not just the first time.
    /// </summary>
    [SerializeField]
    [Range(2, 20)]
    private int _numberOfPlayersRequiredForGameStart = 2;

    /// <summary>
    /// Spacing along the negative x axis, used both for revived monsters and for the gaps between
    /// teleported monsters.
    /// </summary>
    [SerializeField]
    private float _revivedMonsterSpawnOffset = 10;

    /// <summary>
    /// Alive monsters closer than this to the teleport target are left where they are.
    /// </summary>
    [SerializeField]
    [Tooltip("The minimum distance between the monster and the defense point we need to consider teleporting that monster")]
    private float _minimumDistanceFromDefensePointForTeleport = 5;

    /// <summary>
    /// Serialized default that MonsterAmount returns unless a static override is active.
    /// </summary>
    [SerializeField]
    [Tooltip("The amount of monsters to spawn")]
    [Range(1,4)]
    private int _monsterAmount = 2;

    /// <summary>
    /// FIFO queue of players forced to become monsters; SetupMonsterSelections consumes entries
    /// from the front and keeps any that exceed the requested amount for the next round.
    /// </summary>
    private List<PlayerControllerServer> _monsterOverride = new List<PlayerControllerServer>();

    public List<PlayerControllerServer> AllMonsterPlayerControllersServer
    {
        get { return this._allMonsterPlayerControllersServer; }
    }

    /// <summary>
    /// Raised on each login while the player count is at or above the required number, so listeners
    /// may receive it several times.
    /// </summary>
    public event Action HaveEnoughPlayers;

    public event Action MonsterPlayerDisconnected;
    /// <summary>
    /// Carries the current number of alive monsters counted from UnitManager.MonsterUnits.
    /// </summary>
    public event Action<int> MonsterAmountChanged;
    public event Action AllMonstersDead;

    public event Action<UnitType> MonsterDiedOnServer;

    public static MonsterSpawnManager Instance
    {
        get { return _instance; }
    }

    public int NumberOfPlayersRequiredForGameStart
    {
        get { return _numberOfPlayersRequiredForGameStart; }
    }

    /// <summary>
    /// Returns the static override when one is set, otherwise the serialized amount; for example,
    /// after OverrideMonsterAmount(3) this returns 3 whatever _monsterAmount is.
    /// </summary>
    public int MonsterAmount
    {
        get
        {
            if (_monsterAmountOverride != DONT_OVERRIDE)
            {
                return _monsterAmountOverride;
            }

            return _monsterAmount;
        }
    }

    /// <summary>
    /// Keeps the first instance as the singleton; Destroy(this) removes only this component,
    /// leaving its GameObject in the scene.
    /// </summary>
    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this);
            return;
        }

        _instance = this;
    }

    /// <summary>
    /// Queues a player at most once, so their position in the queue decides whether they are taken
    /// when fewer monsters are needed than are queued.
    /// </summary>
    public void MonsterOverride(PlayerControllerServer playerControllerServer)
    {
        if (!_monsterOverride.Contains(playerControllerServer))
        {
            _monsterOverride.Add(playerControllerServer);
        }
    }

    /// <summary>
    /// Rebuilds the monster list from scratch: destroyed controllers are dropped from the queue, up
    /// to monsterAmount queued players are taken from its front, and the remainder is chosen by
    /// MonsterLongestTimeSelectionManager. Every player in allPlayers then gets IsSelectingMonster
    /// set to true or false, and only the true ones are recorded.
    /// </summary>
    public void SetupMonsterSelections(int monsterAmount, List<PlayerControllerServer> allPlayers)
    {
        _allMonsterPlayerControllersServer.Clear();

        _monsterOverride.RemoveAll((controller) => controller == null);

        // Captured before the loop below removes entries, so the subtraction on the next check
        // uses the queue size as it was on entry.
        int overriddenMonsterCount = _monsterOverride.Count;

        List<PlayerControllerServer> newMonsters = new List<PlayerControllerServer>();

        if (overriddenMonsterCount > 0)
        {
            // Example: three queued players and monsterAmount 2 take the first two and leave one
            // queued; one queued player and monsterAmount 3 take that one.
            int maxOverrideAmount = Mathf.Min(overriddenMonsterCount, monsterAmount);

            for (int i = 0; i < maxOverrideAmount && i < monsterAmount; i++)
            {
                newMonsters.Add(_monsterOverride[0]);
                _monsterOverride.RemoveAt(0);
            }
        }

        // With one override and monsterAmount 3 this asks the selection manager for 2 more; with
        // three overrides and amount 2 the difference is negative and no selection runs.
        if (monsterAmount - overriddenMonsterCount > 0)
        {
            IMonsterSelectionManager monsterSelectionManager = new MonsterLongestTimeSelectionManager();

            newMonsters.AddRange(monsterSelectionManager.SelectNewMonsters(monsterAmount - overriddenMonsterCount, allPlayers));
        }

        int index = 0;

        foreach (var playerController in allPlayers)
        {
            // Assigned for every player, so players who were monsters last round are switched back
            // when they are not chosen again.
            playerController.UnitSelectionControllerServer.IsSelectingMonster = newMonsters.Contains(playerController);

            if (playerController.UnitSelectionControllerServer.IsSelectingMonster)
            {
                Debug.LogFormat("Setting player {0} as monster", playerController.PlayerName);

                // Picks a uniformly random entry from SelectableMonsterUnitTypes, since the
                // integer overload of Random.Range excludes its upper bound.
                playerController.UnitSelectionControllerServer.SetAutoSelectMonsterType(UnitSelectionManager.SelectableMonsterUnitTypes[UnityEngine.Random.Range(0, UnitSelectionManager.SelectableMonsterUnitTypes.Length)]);

                index++;
                _allMonsterPlayerControllersServer.Add(playerController);
            }
        }
    }

    public static void OverrideMonsterAmount(int amount)
    {
        _monsterAmountOverride = amount;
    }

    /// <summary>
    /// Subscribes to the static login event and the network manager's disconnection event;
    /// OnDestroy removes both subscriptions.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();
        
        PlayerControllerServer.PlayerLoggedIn += PlayerControllerOnPlayerLoggedIn;

        WelrenexNetworkManager.Instance.EndPlayerDisconnection += OnEndPlayerControllerDisconnection;
    }

    /// <summary>
    /// On a disconnect, removes the player from the monster list and unhooks its Died handler.
    /// During unit selection it only checks whether any monsters remain; in other states it raises
    /// the disconnect and count events, splits a living monster's remaining life among the others,
    /// and while a running state has zero alive monsters it raises AllMonstersDead.
    /// </summary>
    [Server]
    private void OnEndPlayerControllerDisconnection(PlayerControllerServer playerController)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MonsterSpawnManager::OnEndPlayerControllerDisconnection(Assets.Scripts.Player.Controller.PlayerControllerServer)' called on client");
            return;
        }

        //A monster disconnected if we found it in the list.
        bool monsterDisconnected = _allMonsterPlayerControllersServer.Remove(playerController);

        //If he was still alive, his remaining life is shared among the other monsters. We do this in the next if statement.
        bool monsterDiedOnDisconnect = monsterDisconnected && playerController.Unit != null && playerController.Unit.Damageable != null && playerController.Unit.Damageable.IsAlive;

        // True only for a player in the monster list whose unit still had a live Damageable at the
        // moment of removal.
        if (monsterDiedOnDisconnect == true)
        {
            Debug.LogFormat("Alive Monster Removed, Monster Player Name: {0}, Monster Type: {1}", playerController.PlayerName, playerController.Unit.Type);
        }
        else if (monsterDisconnected == true)
        {
            Debug.LogFormat("Dead Monster Removed, Monster Player Name: {0}", playerController.PlayerName);
        }

        // Unhooked for any disconnecting player, monster or not, so a later death of that unit
        // does not reach OnMonsterDiedServer.
        if (playerController.Unit != null && playerController.Unit.Damageable != null)
        {
            playerController.Unit.Damageable.Died -= OnMonsterDiedServer;
        }

        // No monster units are fighting yet in unit selection, so the only check is whether the
        // monster player list has become empty.
        if (CobraStateMachine.Instance.GameState == GameStateType.UnitSelection)
        {
            if (_allMonsterPlayerControllersServer.Count == 0)
            {
                AllMonstersDied();
            }

            return;
        }

        // Counted from UnitManager.MonsterUnits rather than from the player list, so the result
        // depends on what UnitManager still holds for the disconnected unit.
        int currentAliveMonsterCount = CountAliveMonsters();

        if (monsterDisconnected)
        {
            MonsterPlayerDisconnected.SafeInvoke();
            MonsterAmountChanged.SafeInvoke(currentAliveMonsterCount);

            if (monsterDiedOnDisconnect == true)
            {
                float monsterLifePool = playerController.Unit.Damageable.CurrentLife;

                // Each alive monster heals the pool divided by the alive count; for example, a
                // pool of 300 with 3 alive monsters heals each by 100.
                foreach (var monsterPlayer in _allMonsterPlayerControllersServer)
                {
                    BaseMonster monsterUnit = monsterPlayer.Unit as BaseMonster;

                    if (monsterUnit == null || monsterUnit.Damageable == null || monsterUnit.Damageable.IsAlive == false)
                    {
                        continue;
                    }

                    //heal their share of the health pool.
                    monsterUnit.Damageable.Heal(monsterLifePool / currentAliveMonsterCount);
                }
            }
        }

        // Outside a running state the round is not judged, so reaching zero alive monsters does
        // not end it here.
        if (CobraStateMachine.Instance.GameState.IsRunningState() == false)
            return;

        if (currentAliveMonsterCount > 0)
            return;

        if (monsterDiedOnDisconnect == false)
        {
            Debug.LogErrorFormat("No alive monster removed but still somehow no alive monsters are left.\nState: {0}", CobraStateMachine.Instance.GameState);
        }

        AllMonstersDied();
    }

    /// <summary>
    /// Counts entries of UnitManager.MonsterUnits that are non-null and have a living Damageable;
    /// returns 0 for an empty list.
    /// </summary>
    public int CountAliveMonsters()
    {
        int currentAliveMonsterCount = 0;

        List<BaseUnit> _monsterUnits = UnitManager.MonsterUnits;
        for (int i = 0; i < _monsterUnits.Count; i++)
        {
            if (_monsterUnits[i] == null || _monsterUnits[i].Damageable == null || _monsterUnits[i].Damageable.IsAlive == false)
                continue;

            currentAliveMonsterCount += 1;
        }

        return currentAliveMonsterCount;
    }

    [Server]
    public List<BaseMonster> GetDeadOrAliveMonsters(bool alive)
    {
        // Off the server this returns null instead of a list, which is why several callers check
        // for null.
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Collections.Generic.List`1<BaseMonster> MonsterSpawnManager::GetDeadOrAliveMonsters(System.Boolean)' called on client");
            return default(List<BaseMonster>);
        }

        var aliveMonsters = new List<BaseMonster>();

        if (UnitManager.MonsterUnits.Count == 0)
        {
            return aliveMonsters;
        }

        foreach (var monster in UnitManager.MonsterUnits)
        {
            // Comparing gameObject with false uses Unity's object-to-bool conversion, which also
            // filters out units whose GameObject has been destroyed.
            if(monster == null || monster.gameObject == false || monster.Damageable == null || monster.Damageable.IsAlive != alive)
            {
                continue;
            }

            aliveMonsters.Add(monster as BaseMonster);
        }

        return aliveMonsters;
    }

    [Server]
    private void AllMonstersDied()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MonsterSpawnManager::AllMonstersDied()' called on client");
            return;
        }

        Debug.Log("All monsters died!");

        AllMonstersDead.SafeInvoke();
    }

    /// <summary>
    /// Runs for every login, so the threshold check repeats each time a player joins.
    /// </summary>
    [Server]
    private void PlayerControllerOnPlayerLoggedIn(PlayerControllerServer playerController)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MonsterSpawnManager::PlayerControllerOnPlayerLoggedIn(Assets.Scripts.Player.Controller.PlayerControllerServer)' called on client");
            return;
        }

        if (ServerPlayerManager.PlayerCount >= _numberOfPlayersRequiredForGameStart)
        {
            HaveEnoughPlayers.SafeInvoke();
        }
    }
    
    [Server]
    public void RegisterMonsterSpawn(PlayerControllerServer monsterPlayerControllerServer)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MonsterSpawnManager::RegisterMonsterSpawn(Assets.Scripts.Player.Controller.PlayerControllerServer)' called on client");
            return;
        }

        // Announces the updated alive count before the new monster is hooked up.
        MonsterAmountChanged.SafeInvoke(CountAliveMonsters());

        try
        {
            // Reading connectionToClient only probes the player's connection; an exception is
            // taken to mean the player left during spawning, and the unit is killed.
            NetworkConnection connection = monsterPlayerControllerServer.connectionToClient;
        }
        catch(Exception exception)
        {
            Debug.LogError("Had a disconnected player remain on monster spawn! Trying again..\n" + exception);
            monsterPlayerControllerServer.Unit.Damageable.Kill();
        }

        var monsterUnit = (BaseMonster)monsterPlayerControllerServer.Unit;

        // Hooks the death handler that leads to MonsterDiedServer;
        // OnEndPlayerControllerDisconnection removes it when the player leaves.
        monsterUnit.Damageable.Died += OnMonsterDiedServer;

        //for monsters to receive their game starting messages.
        monsterPlayerControllerServer.UnitSelectionControllerServer.TrySendGameStartingMessage(monsterPlayerControllerServer.Unit.Type);
    }

    /// <summary>
    /// Casts the dead unit to BaseMonster, which assumes only monster units were hooked through
    /// RegisterMonsterSpawn.
    /// </summary>
    private void OnMonsterDiedServer(Damageable damageable)
    {
        Debug.LogFormat("Monster Died, Monster Player Name: {0}, Monster Type: {1}", damageable.BaseUnit.PlayerName, damageable.BaseUnit.Type);
        
        MonsterDiedServer((BaseMonster)damageable.BaseUnit);
    }

    /// <summary>
    /// Revives only when at least one monster is dead and at least one is alive, and returns
    /// whether a revival was started. Each dead body is network-destroyed and a new unit is spawned
    /// from the player's last chosen unit data, offset to the left of revivePosition.
    /// </summary>
    [Server]
    /// <summary>
    /// This will respawn currently dead monsters around a position in an offset to define the new monster location.
    /// </summary>
    public bool TryReviveMonsters(Vector3 revivePosition)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Boolean MonsterSpawnManager::TryReviveMonsters(UnityEngine.Vector3)' called on client");
            return default(bool);
        }

        // A dead monster has left UnitManager's monsters, but its player keeps the body as its unit.
        var deadMonsters = _allMonsterPlayerControllersServer.Select(player => player.Unit as BaseMonster).Where(monster => monster != null && !monster.Damageable.IsAlive).ToList();
        var aliveMonsters = GetDeadOrAliveMonsters(true);

        if (deadMonsters.Count == 0 || aliveMonsters.Count == 0)
            return false;

        for (int i = 0; i < deadMonsters.Count; i++)
        {
            // Captured from the player's selection controller so the revived monster respawns with
            // the same equipment it last chose.
            UnitEquippedItems lastData = deadMonsters[i].PlayerController.ServerController.UnitSelectionControllerServer.LastChosenUnitData;

            NetworkServer.Destroy(deadMonsters[i].gameObject);

            // Every revived monster uses the same spot; its relative health is applied in the Done
            // callback, once the asynchronous spawn has produced the unit.
            deadMonsters[i].PlayerController.ServerController.SpawnUnit(lastData, revivePosition + Vector3.left * _revivedMonsterSpawnOffset)
                .Done(revivedMonster => revivedMonster.GetComponent<MonsterDynamicLife>().SetRevivedMonsterRelativeHealth(_revivedMonsterRelativeHealth));
        }

        return true;
    }

    [Server]
    public void TryTeleportAliveMonstersToDefensePoint(Vector3 teleportPosition)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MonsterSpawnManager::TryTeleportAliveMonstersToDefensePoint(UnityEngine.Vector3)' called on client");
            return;
        }

        var aliveMonsters = GetDeadOrAliveMonsters(true);

        if (aliveMonsters.IsNullOrEmpty())
        {
            return;
        }

        // Offsets grow by one step per monster moved, so with a step of 10 the first moved monster
        // lands 10 units left of the target and the second 20 units left.
        float currentOffset = _revivedMonsterSpawnOffset;
        foreach (var monster in aliveMonsters)
        {
            // Monsters already near the defense point are skipped and do not use up an offset
            // slot.
            if (Vector3.Distance(monster.transform.position, teleportPosition) < _minimumDistanceFromDefensePointForTeleport)
            {
                continue;
            }

            monster.transform.position = teleportPosition + Vector3.left * currentOffset;

            currentOffset += _revivedMonsterSpawnOffset;
        }

    }

    /// <summary>
    /// Applies the flag to every alive monster's Damageable; dead monsters keep whatever
    /// invulnerability they had.
    /// </summary>
    [Server]
    public void SetAliveMonstersInvulnerable(bool isInvunerable)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MonsterSpawnManager::SetAliveMonstersInvulnerable(System.Boolean)' called on client");
            return;
        }

        var aliveMonsters = GetDeadOrAliveMonsters(true);

        if (aliveMonsters == null)
        {
            return;
        }

        foreach (var monster in aliveMonsters)
        {
            var damageable = monster.Damageable;
            if (damageable == null)
            {
                continue;
            }

            damageable.SetInvulnerability(isInvunerable);
        }
    }

    /// <summary>
    /// Heals each alive monster by the relative amount taken from DynamicVariableManager's
    /// segment-end heal percent.
    /// </summary>
    [Server]
    public void HandleMonsterHealthReward()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MonsterSpawnManager::HandleMonsterHealthReward()' called on client");
            return;
        }

        var aliveMonsters = GetDeadOrAliveMonsters(true);

        if (aliveMonsters == null)
        {
            return;
        }
        foreach (var monster in aliveMonsters)
        {
            monster.Damageable.HealRelative(DynamicVariableManager.instance.GetSegmentEndMonsterHealPercent());
        }
    }

    /// <summary>
    /// This will clear the monsters
    /// </summary>
    [Server]
    public void ClearMonsters()
    {
        // Empties only this manager's list of monster players; queued overrides and UnitManager's
        // units stay as they are.
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MonsterSpawnManager::ClearMonsters()' called on client");
            return;
        }

        _allMonsterPlayerControllersServer.Clear();
    }

    /// <summary>
    /// After a death, an alive count of zero raises AllMonstersDead and skips MonsterDiedOnServer;
    /// otherwise the died type is announced and the units are scanned again, raising
    /// AllMonstersDead only if that second scan finds no living monster.
    /// </summary>
    [Server]
    private void MonsterDiedServer(BaseMonster monster)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MonsterSpawnManager::MonsterDiedServer(BaseMonster)' called on client");
            return;
        }

        int currentAliveMonsterCount = CountAliveMonsters();
        if (currentAliveMonsterCount == 0)
        {
            AllMonstersDied();
            return;
        }

        MonsterDiedOnServer.SafeInvoke(monster.Type);

        //we check the count for safety.
        List<BaseUnit> monsterUnits = UnitManager.MonsterUnits;

        //safe extra check.
        for (int i = 0; i < monsterUnits.Count; i++)
        {
            // Returns as soon as one living unit is found, which is the expected result since the
            // count above was not zero.
            if (monsterUnits[i].Damageable != null && monsterUnits[i].Damageable.IsAlive == true)
            {
                //at least one monster is alive.
                return;
            }
        }

        //This should not be possible because the currentAliveMonsterCount (counted above) relies on these same values to count the monsters alive.
        Debug.LogErrorFormat("All monsters are dead but game data is corrupted: allMonsters = {0}, aliveMonsters = {1}, monsterUnits = {2}", _allMonsterPlayerControllersServer.Count, currentAliveMonsterCount, UnitManager.MonsterUnits);

        // Reached only when the recount and this scan disagree, and ends the round so the game
        // does not wait for a death that cannot come.
        AllMonstersDied();
    }

    /// <summary>
    /// This will return the monster that is the farthest behind from the defense point.
    /// </summary>
    /// <returns>Farthest behind monster.</returns>
    [Server]
    public BaseMonster GetFarthestBehindMonsterServer()
    {
        // Picks the alive monster with the smallest x position; for x values 3, -5 and 8 it
        // returns the one at -5. The first valid monster is always taken, so the starting value of
        // largestBehind never decides the result.
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'BaseMonster MonsterSpawnManager::GetFarthestBehindMonsterServer()' called on client");
            return default(BaseMonster);
        }

        var aliveMonsters = GetDeadOrAliveMonsters(true);

        if (aliveMonsters == null || aliveMonsters.Count == 0)
        {
            return null;
        }

        if (aliveMonsters.Count == 1)
        {
            return aliveMonsters[0];
        }

        float largestBehind = -1;
        BaseMonster farthestBehindMonster = null;

        foreach (var monster in aliveMonsters)
        {
            if (monster == null || monster.transform == null)
            {
                continue;
            }

            if (farthestBehindMonster == null || monster.transform.position.x < largestBehind)
            {
                largestBehind = monster.transform.position.x;
                farthestBehindMonster = monster;
            }
        }

        return farthestBehindMonster;
    }

    /// <summary>
    /// This will return the monster that is the most advanced and that might threaten the base the most
    /// </summary>
    /// <returns>Most advanced monster.</returns>
    [Server]
    public BaseMonster GetMostAdvancedMonsterServer()
    {
        // Picks the alive monster with the largest x position; for x values 3, -5 and 8 it returns
        // the one at 8, and a single alive monster is returned without comparison.
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'BaseMonster MonsterSpawnManager::GetMostAdvancedMonsterServer()' called on client");
            return default(BaseMonster);
        }

        var aliveMonsters = GetDeadOrAliveMonsters(true);

        if (aliveMonsters == null || aliveMonsters.Count == 0)
        {
            return null;
        }

        if (aliveMonsters.Count == 1)
        {
            return aliveMonsters[0];
        }

        float biggestAdvancing = -1;
        BaseMonster monsterMostAdvancing = null;

        foreach (var monster in aliveMonsters)
        {
            if (monster == null || monster.transform == null)
            {
                continue;
            }

            if (monsterMostAdvancing == null || monster.transform.position.x > biggestAdvancing)
            {
                biggestAdvancing = monster.transform.position.x;
                monsterMostAdvancing = monster;
            }
        }

        return monsterMostAdvancing;
    }

    /// <summary>
    /// This will return the a random monster.
    /// </summary>
    /// <returns>A random monster alive, null if there are no monsters alive.</returns>
    [Server]
    public BaseMonster GetRandomMonsterServer()
    {
        // Uses the integer overload of Random.Range, whose upper bound is exclusive, so any index
        // from 0 to Count - 1 can be chosen.
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'BaseMonster MonsterSpawnManager::GetRandomMonsterServer()' called on client");
            return default(BaseMonster);
        }

        var aliveMonsters = GetDeadOrAliveMonsters(true);

        if (aliveMonsters.Count == 0)
        {
            return null;
        }

        return aliveMonsters[UnityEngine.Random.Range(0, aliveMonsters.Count)];
    }

    /// <summary>
    /// Returns the position of the first living monster in UnitManager's list, or the static
    /// LastMonsterDiedPosition when none is alive.
    /// </summary>
    [Client]
    public static Vector3 GetLastDeadOrAliveMonsterPosition()
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'UnityEngine.Vector3 MonsterSpawnManager::GetLastDeadOrAliveMonsterPosition()' called on server");
            return default(Vector3);
        }

        // Damageable in the condition uses Unity's object-to-bool conversion, so a destroyed
        // Damageable counts as missing.
        var alive = UnitManager.MonsterUnits.FirstOrDefault(monster => monster.Damageable && monster.Damageable.IsAlive);

        return alive != null ? alive.transform.position : LastMonsterDiedPosition;
    }

    /// <summary>
    /// Sorts monsters by ascending squared distance to position and returns the last entry, which
    /// is the monster farthest from that position; returns null when there are no monster units.
    /// </summary>
    public static BaseUnit GetClosestMonster(Vector3 position)
    {
        if (UnitManager.MonsterUnits.Count == 0)
            return null;

        var buffer = UnitManager.MonsterUnits.OrderBy(x => (x.transform.position - position).sqrMagnitude).ToList();
        return buffer.Last();
    }

    /// <summary>
    /// Measures from the defense point, and falls back to the Bruiser spawn center when there is no
    /// defense point or no monster unit exists.
    /// </summary>
    public static Vector3 GetFarthestMonsterOrSpawnPosition()
    {
        if (DefensePoint.Instance != null)
        {
            var closestFarthestMonster = GetClosestMonster(DefensePoint.Instance.transform.position);
            if (closestFarthestMonster != null)
            {
                return closestFarthestMonster.transform.position;
            }
        }
        else
        {
            Debug.LogWarning("Tried to get farthest monster or spawn position, but defense point is null so the round probably hadn't started yet and this get should not be called");
        }

        return BaseUnitSpawnManager.instance.GetSpawnCenterPosition(UnitType.Bruiser);
    }

    /// <summary>
    /// The login event is static and would keep a reference to this destroyed component, so it is
    /// unsubscribed here; the instance events are cleared so listeners are released.
    /// </summary>
    private void OnDestroy()
    {
        PlayerControllerServer.PlayerLoggedIn -= PlayerControllerOnPlayerLoggedIn;

        if (WelrenexNetworkManager.Instance != null)
        {
            WelrenexNetworkManager.Instance.EndPlayerDisconnection -= OnEndPlayerControllerDisconnection;
        }

        MonsterDiedOnServer = null;
        AllMonstersDead = null;
        HaveEnoughPlayers = null;
        MonsterAmountChanged = null;
        MonsterPlayerDisconnected = null;
    }

    private void UNetVersion()
    {

    }

    /// <summary>
    /// Writes nothing and reports not dirty, so this behaviour syncs no state; OnDeserialize must
    /// read nothing to stay matched with it.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool dirty = false;
        return dirty;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {

    }    
}
