/*
 * Keeps a list of standing portals in step with Portal's static spawn and destroy events. After
 * every change it scans the list for the portal nearest DefensePoint.Instance and caches the
 * result, so readers don't repeat the scan. Instance is set in Awake, and the subscriptions last
 * from Awake to OnDestroy.
 */
using System.Collections.Generic;
using Assets.Scripts.World;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// Server side: the portals still standing in the city, and of them the one nearest the
    /// defense point, updated as portals spawn and fall.
    /// </summary>
    public class PortalsManager : MonoBehaviour
    {
        private readonly List<Portal> _availablePortals = new List<Portal>();

        public static PortalsManager Instance { get; private set; }

        public List<Portal> AvailablePortals
        {
            // Returns the live list, not a copy; changes made through it don't refresh
            // CachedClostestPortal.
            get { return _availablePortals; }
        }

        public Portal CachedClostestPortal { get; private set; }

        private void Awake()
        {
            Instance = this;
            Portal.ServerPortalSpawned += OnPortalSpawned;
            Portal.ServerPortalDestroyed += OnPortalDestroyed;
        }

        private void OnDestroy()
        {
            // The events are static, so without unsubscribing they would keep calling a destroyed
            // manager.
            Portal.ServerPortalSpawned -= OnPortalSpawned;
            Portal.ServerPortalDestroyed -= OnPortalDestroyed;
        }

        private void OnPortalSpawned(Portal portal)
        {
            _availablePortals.Add(portal);
            CacheClosestPortal();
        }

        private void OnPortalDestroyed(Portal portal)
        {
            _availablePortals.Remove(portal);
            CacheClosestPortal();
        }

        private void CacheClosestPortal()
        {
            // The cache is cleared first, so it is null when there is no defense point or no
            // portal. It is recomputed only on the next portal event, not when a defense point
            // appears.
            CachedClostestPortal = null;
            if (DefensePoint.Instance == null)
            {
                return;
            }

            Vector3 defensePointPosition = DefensePoint.Instance.transform.position;
            float closestDistance = float.MaxValue;
            foreach (Portal portal in _availablePortals)
            {
                float distance = Vector3.Distance(portal.transform.position, defensePointPosition);
                // Strict less-than keeps the earlier portal on a tie.
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    CachedClostestPortal = portal;
                }
            }
        }
    }
}
