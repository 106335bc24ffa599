/*
 * Ends an object's life a set number of seconds after it starts, on the server only. When time
 * runs out, an attached Damageable is killed so its death events run; otherwise the object is
 * destroyed, network-wide when it has a NetworkIdentity.
 */
using Assets.Scripts.Networking;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Damage
{
    [JsonObject]
    public class LimitedLifetime : MonoBehaviour
    {
        [SerializeField]
        [Range(1, 20)]
        [JsonProperty]
        protected float Lifetime = 5;

        protected virtual void Start()
        {
            // Only the server schedules the end, so clients never end the lifetime themselves.
            if (WelrenexNetworkManager.IsServer)
                Invoke("LifetimeEnded", Lifetime);
        }

        protected void LifetimeEnded()
        {
            var damageable = GetComponent<Damageable>();
            if (damageable != null)
            {
                // A Damageable that has already died is left alone rather than killed a second
                // time.
                if (!damageable.IsAlive)
                    return;

                damageable.Kill();
            }
            else
            {
                var networked = GetComponent<NetworkIdentity>();
                if (networked != null)
                {
                    NetworkServer.Destroy(gameObject);
                }
                else
                {
                    Destroy(gameObject);
                }
            }
        }

        private void OnDestroy()
        {
            // Drops the pending LifetimeEnded call when the object is destroyed before its time is
            // up.
            CancelInvoke();
        }
    }
}
