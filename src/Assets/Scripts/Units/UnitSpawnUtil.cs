using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units
{
    /// <summary>
    /// Server side: puts a new unit of a type into the match, at the spawn point the level's spawn
    /// manager picks, owned by the named player.
    /// </summary>
    public static class UnitSpawnUtil
    {
        /// <summary>
        /// A null position lets the spawn manager choose; a given one is passed to it as the
        /// predefined position.
        /// </summary>
        public static BaseUnit SpawnUnitPrefab(UnitType unitType, Vector3? position, UnitEquippedItems unitEquippedItems, string playerName = "", int playerGameServerId = 0)
        {
            Vector3 spawnPosition = MonoSingleton<BaseUnitSpawnManager>.instance.GetSpawnPosition(unitType, position);
            BaseUnit unit = Object.Instantiate(GameResourceManager.UnitResourceManager.GetPrefab(unitType), spawnPosition, Quaternion.identity);
            unit.Spawn(playerName, playerGameServerId, unitEquippedItems);
            NetworkServer.Spawn(unit.gameObject);
            return unit;
        }
    }
}
