using UnityEngine;

namespace Assets.Scripts.UnitSpawn
{
    /// <summary>
    /// Always spawns at the object's own position; needs no setup.
    /// </summary>
    public class UnitSpawnPoint : BaseUnitSpawn
    {
        // called when a new UnitSpawn gets a position
        protected override Vector3 InternalGetSpawnPoint() { return Center; }
        protected override void Setup() { }        
    }
}
