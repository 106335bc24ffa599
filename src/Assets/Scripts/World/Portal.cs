/*
 * Links a networked building's death to its unit spawner and announces each portal's lifetime on
 * the server through two static events. The server subscribes to Died in OnStartServer, and pure
 * clients subscribe in OnStartClient. A death force-destroys the spawner and raises
 * ServerPortalDestroyed on the server. A portal destroyed while still alive is announced from
 * OnDestroy instead.
 */
using System;

using Assets.Scripts.Networking;
using Assets.Scripts.UnitSpawn;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.World
{
    [RequireComponent(typeof(BoxCollider))]
    [RequireComponent(typeof(Building))]
    public class Portal : NetworkBehaviour
    {
        #region Events

        public static event Action<Portal> ServerPortalSpawned;
        public static event Action<Portal> ServerPortalDestroyed;

        #endregion

        #region Property Accessors

        public Building Building
            { get { return _building; } }

        #endregion

        #region Private Members

        private BaseUnitSpawn _unitSpawn;
        private Building _building;

        #endregion

        #region Unity

        private void Awake()
        {
            _unitSpawn = GetComponent<BaseUnitSpawn>();
            _building = GetComponent<Building>();

            // The delegate is cached statically and reused for every portal's subscription.
            if (_activeSceneChangedCallback == null)
            {
                _activeSceneChangedCallback = SceneManagerOnActiveSceneChanged;
            }
            SceneManager.activeSceneChanged += _activeSceneChangedCallback;
        }

        /// <summary>
        /// Runs on the next active-scene change. It unsubscribes itself and drops all subscribers
        /// of both static events, so handlers from the previous scene stop receiving portal events.
        /// </summary>
        private static void SceneManagerOnActiveSceneChanged(Scene previousScene, Scene scene)
        {
            if (_deActiveSceneChangedCallback == null)
            {
                _deActiveSceneChangedCallback = SceneManagerOnActiveSceneChanged;
            }
            SceneManager.activeSceneChanged -= _deActiveSceneChangedCallback;
            ServerPortalSpawned = null;
            ServerPortalDestroyed = null;
        }

        public override void OnStartServer()
        {
            base.OnStartServer();

            _building.Damageable.Died += PortalDestroyed;
            ServerPortalSpawned.SafeInvoke(this);
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            // On a host OnStartServer has already subscribed, so returning here keeps
            // PortalDestroyed from being attached twice.
            if (WelrenexNetworkManager.IsServer)
            {
                return;
            }

            _building.Damageable.Died += PortalDestroyed;
        }

        private void OnDestroy()
        {
            // A dead building has already run PortalDestroyed and raised the event, so only a
            // portal that is still alive is announced here.
            if (_building.Damageable == null || !_building.Damageable.IsAlive)
            {
                return;
            }

            _building.Damageable.Died -= PortalDestroyed;
            if (WelrenexNetworkManager.IsServer)
            {
                ServerPortalDestroyed.SafeInvoke(this);
            }
        }

        private void PortalDestroyed(Damageable building)
        {
            // Detaches before acting, so this subscription triggers the cleanup only once.
            _building.Damageable.Died -= PortalDestroyed;
            if (_unitSpawn != null)
            {
                _unitSpawn.ForceDestroy();
            }

            if (WelrenexNetworkManager.IsServer)
            {
                ServerPortalDestroyed.SafeInvoke(this);
            }
        }

        private void UNetVersion()
        {
        }

        #endregion
        private static UnityAction<Scene, Scene> _activeSceneChangedCallback;
        private static UnityAction<Scene, Scene> _deActiveSceneChangedCallback;
    }
}
