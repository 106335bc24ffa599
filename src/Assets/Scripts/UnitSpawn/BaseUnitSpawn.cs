/*
 * Base for spawn locations that register themselves with the BaseUnitSpawnManager singleton on
 * Start and unregister when destroyed. Subclasses supply Setup, which runs once before the spawn
 * becomes available, and the point calculation itself. GetSpawnPosition wraps that calculation: a
 * spawn that is not reusable hands out one position and refuses every later request.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using UnityEngine;

namespace Assets.Scripts.UnitSpawn
{
    public abstract class BaseUnitSpawn : MonoBehaviour
    {
        // set manually in prefab (monobehaviour)
        [SerializeField, Tooltip("Determines who this spawn object belongs to Monster/Army")]
        private UnitMetaType _unitMetaType;

        [SerializeField, Tooltip("Determines whether this spawn can be used more than once")]
        private bool _isResusable;

        // Properties                                                                           
        public UnitMetaType UnitMetaType { get { return _unitMetaType; } }
        public bool IsSpawnAvailable { get; private set; }
        public Vector3 Center { get { return transform.position; } }
        protected abstract void Setup();
        protected abstract Vector3 InternalGetSpawnPoint();

        // Unity methods                                                                        
        private void Start()
        {
            if (BaseUnitSpawnManager.instance == null)
            {
                // Without the manager the spawn cannot be registered, so its whole GameObject is
                // removed.
                Debug.LogError("BaseUnitSpawnManager.instance does exist, destroying", gameObject);
                Destroy(gameObject);
                return;
            }

            // Setup runs before the spawn is marked available and registered, so a subclass is
            // ready by the time the manager can use it.
            Setup();
            IsSpawnAvailable = true;

            BaseUnitSpawnManager.instance.AddUnitSpawn(this);
        }                                           

        private void OnDestroy()
        {
            if (BaseUnitSpawnManager.instance != null)
            {
                BaseUnitSpawnManager.instance.RemoveUnitSpawn(this);
            }
        }        
        
        public Vector3 GetSpawnPosition()
        {
            if (!IsSpawnAvailable)
            {
                Debug.LogError("Tried to get spawn position but unit spawn is no longer available", gameObject);
                // A used-up spawn logs an error and returns Vector3.zero.
                return Vector3.zero;
            }

            // A non-reusable spawn is marked used before its point is computed, so even a failed
            // calculation uses it up.
            if (!_isResusable)
            {
                IsSpawnAvailable = false;
            }

            return InternalGetSpawnPoint();
        }

        public void ForceDestroy()
        {
            // Destroys only this component, not its GameObject; OnDestroy then unregisters it from
            // the manager.
            Destroy(this);
        }
    }
}
