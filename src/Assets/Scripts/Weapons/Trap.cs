/*
 * Abstract base for traps, which activate when their Damageable dies. On the server, OnStartServer
 * ties the Damageable's Died event to OnActivate, and a trigger contact kills that Damageable.
 * Clients that are not also the server remove the collider, so trigger contact can only happen on
 * the server.
 */
using Assets.Scripts.Networking;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
namespace Assets.Scripts.Weapons
{
    [Skip, JsonObject(MemberSerialization.OptIn)]
    [RequireComponent(typeof(Damageable))]
    public abstract class Trap : BaseSpawnable
    {
        [Server]
        protected abstract void OnActivate();

        public override void OnStartClient()
        {
            base.OnStartClient();
            if (!base.isServer)
            {
                // A host keeps its collider because isServer is true there.
                Destroy(GetComponent<Collider>());
            }
        }

        /// <summary>
        /// Unity calls this; subclasses hook in through OnStart instead.
        /// </summary>
        private void Start()
        {
            OnStart();
        }

        protected virtual void OnStart()
        {
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            // Subscribed only on the server, so OnActivate runs only there.
            Damageable.Died += delegate
            {
                OnActivate();
            };
        }

        [Server]
        public void OnTriggerEnter()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Weapons.Trap::OnTriggerEnter()' called on client");
                return;
            }
            // Kills its own Damageable, which leads into the Died handler above rather than
            // calling OnActivate directly.
            Damageable.Kill(false);
        }
    }
}
