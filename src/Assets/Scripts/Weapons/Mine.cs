/*
 * A trap that, once its base class activates it on the server, waits a moment, deals falloff
 * explosive damage within a radius, and asks clients to play an explosion. It then removes itself
 * across the network. Activation only starts a coroutine, so the delay and the teardown happen
 * over later frames.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using JetBrains.Annotations;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
    [Skip]
    [UsedImplicitly]
    [JsonObject(MemberSerialization.OptIn)]
    public class Mine : Trap
    {
        [SerializeField]
        [JsonProperty]
        private LayerMask _damageMask;
        [SerializeField]
        [JsonProperty]
        [Tooltip("Dynamic damage of explosion (with falloff)")]
        private DynamicDamageAmount _blastDamage;
        [SerializeField]
        [Tooltip("Radius of explosion")]
        [JsonProperty]
        private float _blastRadius = 0.5f;

        [Server]
        protected override void OnActivate()
        {
            StartCoroutine(Explode());
        }

        [Server]
        private IEnumerator Explode()
        {
            // Waits 0.05 seconds, so the damage and the effect land just after activation rather
            // than inside the activating call.
            yield return new WaitForSeconds(0.05f);

            DamageManager.ApplyExplosiveDamage(BaseAbility, transform.position, _blastRadius, _blastDamage.CalculatedDamage, _damageMask, Owner, null);

            if (EffectManager.Instance != null)
            {
                // A mine with no owner sends a default NetworkInstanceId, so this call never reads
                // from a null owner.
                EffectManager.Instance.PlayEffectOnClients(EffectType.Explosion, transform.position, _blastRadius, 0f, Owner != null ? Owner.netId : new NetworkInstanceId());
            }

            gameObject.SetActive(false);
            NetworkServer.Destroy(gameObject);
        }
    }
}
