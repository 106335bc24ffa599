using System;
using System.Collections.Generic;
using Assets.Scripts.Types;
using UnityEngine;

namespace Assets.Scripts.Spectating
{
    /// <summary>
    /// Client side: keeps the units that can be watched and, while the local player is dead,
    /// which one is watched. A watched unit that goes away hands over to another of its kind.
    /// </summary>
    public static class SpectatingManager
    {
        private static readonly List<ISpectateable> _spectateables = new List<ISpectateable>();
        private static ISpectateable _spectated;
        private static SpectatingType _spectatingType;

        public static event Action<GameObject> StartSpectating;
        public static event Action StopSpectating;

        private static bool _isSpectating;

        public static void AssignSpectatingBaseUnit(BaseUnit unit)
        {
            if (!_spectateables.Contains(unit))
            {
                _spectateables.Add(unit);
            }
        }

        public static void RemoveSpectatingBaseUnit(BaseUnit unit)
        {
            _spectateables.Remove(unit);
            if (_isSpectating && ReferenceEquals(_spectated, unit))
            {
                Start(_spectatingType);
            }
        }

        /// <summary>
        /// Watches the defense point, or the first living unit of the given kind; with nothing to
        /// watch, spectating stops.
        /// </summary>
        public static void Start(SpectatingType spectatingType)
        {
            _spectatingType = spectatingType;
            GameObject target = null;
            _spectated = null;
            if (spectatingType == SpectatingType.DefensePoint)
            {
                target = DefensePoint.Instance != null ? DefensePoint.Instance.gameObject : null;
            }
            else
            {
                foreach (ISpectateable spectateable in _spectateables)
                {
                    BaseUnit unit = spectateable as BaseUnit;
                    if (spectateable.SpectatingType == spectatingType && spectateable.Transform != null && (unit == null || unit.Damageable.IsAlive))
                    {
                        _spectated = spectateable;
                        target = spectateable.Transform.gameObject;
                        break;
                    }
                }
            }

            if (target == null)
            {
                TryStop();
                return;
            }

            _isSpectating = true;
            StartSpectating?.Invoke(target);
        }

        public static void TryStop()
        {
            if (!_isSpectating)
            {
                return;
            }

            _isSpectating = false;
            _spectated = null;
            StopSpectating?.Invoke();
        }
    }
}
