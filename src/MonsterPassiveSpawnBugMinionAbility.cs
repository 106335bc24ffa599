/*
 * On the server, every _spawnDelay seconds spawns a bug minion at the monster, parents and
 * registers it, keeping at most _maximumSpawnAmount alive; spawning pauses while the monster is
 * burrowed and stops once it is missing or dead.
 */
using Assets.Scripts.Serialization;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.Networking;

public class MonsterPassiveSpawnBugMinionAbility : NetworkBehaviour
{
    private int _currentSpawnCount;
    private int _totalSpawnCount;

    [SerializeField, Tooltip("Maximum minions to be spawned by monster"), Range(1, 10)]
    private int _maximumSpawnAmount = 5;

    [SerializeField, Tooltip("Delay time between each spawn"), Range(0.1f, 15f)]
    private float _spawnDelay = 5f;

    public override void OnStartServer()
    {
        base.OnStartServer();

        InvokeRepeating("Spawn", _spawnDelay, _spawnDelay);
	}

    private void Spawn()
    {
        var monster = GetComponent<BaseMonster>();
        if (monster == null || !monster.Damageable.IsAlive)
        {
            CancelInvoke();
            return;
        }

        if (monster.IsBurrowed || _currentSpawnCount >= _maximumSpawnAmount)
        {
            return;
        }

        var minion = (BugMinion)GameResourceSerializationManager.InstansiateUnit(UnitType.BugMinion);
        _currentSpawnCount++;
        _totalSpawnCount++;
        
        minion.SetParent(monster);
        minion.transform.position = monster.transform.position;
        // A death frees a spawn slot; _totalSpawnCount never drops and only numbers names.
        minion.Damageable.Died += (damageable) => _currentSpawnCount--;
        minion.name = "Bug Minion " + _totalSpawnCount;

        monster.MinionCreated(minion);

        NetworkServer.Spawn(minion.gameObject);
	}
}
