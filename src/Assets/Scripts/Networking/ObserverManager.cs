using System;
using System.Collections.Generic;
using Assets.Scripts.Networking.Interfaces;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking
{
    /// <summary>
    /// The idea for the observer manager is it tells the server who can see a player controller.. It does this by stacking different observer checkers which are components which are split up to check different criteria for visibility, so for instance our team component only only tells the controller to rebuild their observers if their team has changes, and this team component will return a value based on if the observer equals or doesn't equal to the team.
    /// </summary>
    public class ObserverManager : NetworkBehaviour
    {
        /// <summary>
        /// Visibility is decided by every registered checker; any one refusing hides the object
        /// from that connection.
        /// </summary>
        private NetworkIdentity _networkIdentity;

        [Server]
        public override void OnSetLocalVisibility(bool isVisible)
        {
            // Turns renderers on or off so hidden objects are not drawn on a host.
            SetVisibility(gameObject, isVisible);
        }

        [Server]
        private static void SetVisibility(GameObject gameObject, bool isVisible)
        {
            var renderers = gameObject.GetComponentsInChildren<Renderer>();
            foreach (var networkApperance in renderers)
            {
                networkApperance.enabled = isVisible;
            }
        }

        private void Awake()
        {
            _networkIdentity = GetComponent<NetworkIdentity>();
        }

        private readonly List<IObserverChecker> _observerCheckers = new List<IObserverChecker>();

        public event Action<NetworkConnection> ConnectionBeganObserving;

        public void RegisterObserverChecker(IObserverChecker checker)
        {
            // Duplicates are ignored so a checker is asked only once.
            if (checker == null || _observerCheckers.Contains(checker))
            {
                return;
            }

            _observerCheckers.Add(checker);
        }

        public override bool OnCheckObserver(NetworkConnection conn)
        {
            if (conn == null)
            {
                return false;
            }

            // With no checkers, UNet's default observer rules apply.
            if (_observerCheckers.Count == 0)
            {
                return base.OnCheckObserver(conn);
            }

            foreach (var checker in _observerCheckers)
            {
                if (!checker.CanObserverSeeMe(conn))
                {
                    return false;
                }
            }

            return true;
        }

        public override bool OnRebuildObservers(HashSet<NetworkConnection> observers, bool initialize)
        {
            if (_observerCheckers.Count == 0)
            {
                return base.OnRebuildObservers(observers, initialize);
            }

            foreach (var connection in NetworkServer.connections)
            {
                if (!OnCheckObserver(connection))
                {
                    continue;
                }

                // Fires before the connection joins the set, so listeners run only for new
                // observers.
                if (!_networkIdentity.observers.Contains(connection))
                {
                    ConnectionBeganObserving.SafeInvoke(connection, true);
                }

                observers.Add(connection);
            }

            // True tells UNet the set was built here and replaces its default.
            return true;
        }
    }
}
