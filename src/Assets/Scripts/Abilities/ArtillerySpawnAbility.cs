/*
 * Spawn ability that places spawns at the owner's crosshair, flattened to 2D. Without a crosshair
 * it logs an error and falls back to the base spawn position.
 */
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class ArtillerySpawnAbility : SpawnAbility
    {
        protected override Vector2 GetSpawnPosition()
        {
            if (OwningBaseUnit.Crosshair == null)
            {
                Debug.LogError("ArtillerySpawnAbility called GetSpawnPosition when the owning base unit has no crosshair!");
                return base.GetSpawnPosition();
            }

            return OwningBaseUnit.Crosshair.transform.position.ToVector2();
        }
    }
}
