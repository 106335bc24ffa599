/*
 * Server-side trigger volume with a limited lifetime. Spawn caches the collider and schedules
 * self-destruction, and each trigger entry is passed to the subclass's Activate.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
    [RequireComponent(typeof(BoxCollider))]
    public abstract class BaseActivator : NetworkBehaviour
    {
        /// <summary>
        /// Null until Spawn has run.
        /// </summary>
        [CanBeNull]
        protected Collider TrailCollider
        {
            get { return _trailCollider; }
        }

        private Collider _trailCollider;

        [Server]
        public virtual void Spawn(float lifeTime)
        {
            _trailCollider = GetComponent<Collider>();

            // Invoke calls SelfDestruct by name after lifeTime seconds, so subclasses that
            // override it are still reached.
            Invoke("SelfDestruct", lifeTime);
        }

        [Server]
        private void OnTriggerEnter(Collider other)
        {
            Activate(other);
        }

        [Server]
        protected abstract void Activate(Collider other);

        [Server]
        protected virtual void SelfDestruct()
        {
            Destroy(gameObject);
        }
    }
}
