/*
 * Abstract singleton base for a manager that gives spawn positions per unit type and tracks unit
 * spawns. Subclasses supply the position lookups and registration, while the base removal raises
 * UnitSpawnRemoved. An override of RemoveUnitSpawn that skips the base call raises no event.
 */
using System;
using Assets.Scripts.Units;
using Assets.Scripts.UnitSpawn;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// Handles the spawning of the local player during a match.
    /// </summary>
    public abstract class BaseUnitSpawnManager : MonoSingleton<BaseUnitSpawnManager>, IUnitSpawnManager
    {
        #region Events

        public event Action UnitSpawnRemoved;

        #endregion

        #region Methods

        public abstract Vector3 GetSpawnCenterPosition(UnitType unitType);
        /// <summary>
        /// predefinedPosition is nullable, and how a subclass treats null is up to that subclass.
        /// </summary>
        public abstract Vector3 GetSpawnPosition(UnitType unitType, Vector3? predefinedPosition);
        public abstract void AddUnitSpawn(BaseUnitSpawn baseUnitSpawn);

        public virtual void RemoveUnitSpawn(BaseUnitSpawn baseUnitSpawn)
        {
            UnitSpawnRemoved.SafeInvoke();
        }

        #endregion
    }
}
