/*
 * Spawn area that turns a box collider's bounds into a rectangle. It asks CollisionUtil for a
 * random collision-free point inside it, with a layer mask chosen by whether the spawn serves
 * monsters or the army.
 */
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.UnitSpawn
{
    public class UnitSpawnArea : BaseUnitSpawn
    {
        // managed privately
        private Rect _spawnRect;
        private int _mask;

        // set manually in prefab (monobehaviour)
        [SerializeField, Tooltip("The box collider component we use to calculate the spawning rect")]
        private BoxCollider _boxCollider;

        [SerializeField, Tooltip("The collision radius to check available positions against"), Range(0.5f, 5f)]
        private float _collisionRadius;

        [SerializeField, Tooltip("The amount of times to try and find a free random position"), Range(1, 50)]
        private int _maxRandomScanIterations = 10;

        // called from Start()
        protected override void Setup()
        {
            // The rect is built from the bounds' min and size via ToVector2. The collider is then
            // disabled so it no longer takes part in physics checks.
            _spawnRect = new Rect(_boxCollider.bounds.min.ToVector2(), _boxCollider.bounds.size.ToVector2());
            _boxCollider.enabled = false;

            // Monster spawns use the spawn collision mask; every other meta type uses the army
            // mask.
            _mask = UnitMetaType == UnitMetaType.Monster ? Masks.SpawnCollisionCheck : Masks.ArmySpawnCollisionCheck;
        }

        // called when a new UnitSpawn gets a position
        protected override Vector3 InternalGetSpawnPoint()
        {
            Vector3? position = CollisionUtil.FindCollisionFreeRandomPosition(_spawnRect, _collisionRadius, _mask, _maxRandomScanIterations);

            if (position != null)
            {
                return position.Value;
            }

            // When the configured number of random attempts finds no free point, the origin is
            // returned after logging.
            Debug.LogError("UnitSpawnArea was unable to find a valid spawn position");
            return Vector3.zero;
        }
    }
}
