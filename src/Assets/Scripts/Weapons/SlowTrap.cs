/*
 * Server-side slow trap: when the inherited Trap logic activates it, it freezes each enemy unit
 * inside its sphere, plays the area and icicle effects on clients, and removes itself from the
 * network. OnActivate runs ApplySlowEffect first and only then deactivates and destroys the
 * object, so the overlap query still sees the trap's own collider radius and position.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class SlowTrap : Trap
    {
        /// <summary>
        /// Seconds that both the freeze and the visual effects last; JsonProperty makes it the only
        /// field here in opt-in JSON.
        /// </summary>
        [SerializeField]
        [JsonProperty]
        [Tooltip("Duration of effect")]
        private float _effectDuration = 3f;

        /// <summary>
        /// Icicle effect scale used when the hit unit reports IsMonster.
        /// </summary>
        [Tooltip("Scaling to apply to icicles effect for a monster target")]
        [Range(0f, 5f)]
        [SerializeField]
        private float _monsterIcicleScale = 1f;

        /// <summary>
        /// Icicle effect scale used for every hit unit that is not a monster.
        /// </summary>
        [Tooltip("Scaling to apply to icicles effect for a minion target")]
        [Range(0f, 5f)]
        [SerializeField]
        private float _minionIcicleScale = 0.5f;

        [Server]
        protected override void OnActivate()
        {
            // Outside an active server this logs a warning and does nothing.
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Weapons.SlowTrap::OnActivate()' called on client");
                return;
            }
            // Stops if the component or its GameObject has already been destroyed, because the
            // steps below need the transform and would destroy it again.
            if (!this || !base.gameObject)
            {
                return;
            }
            ApplySlowEffect();
            if (EffectManager.Instance != null)
            {
                // Without an owner, a default NetworkInstanceId is sent in place of the owner's
                // netId.
                EffectManager.Instance.PlayEffectOnClients(EffectType.SlowArea, base.transform.position, 1f, _effectDuration, (null != Owner) ? Owner.netId : new NetworkInstanceId());
            }
            // Deactivated before the network destroy so it stops acting locally at once.
            base.gameObject.SetActive(value: false);
            NetworkServer.Destroy(base.gameObject);
        }

        [Server]
        private void ApplySlowEffect()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Weapons.SlowTrap::ApplySlowEffect()' called on client");
                return;
            }
            // Height is flattened to 0, so the query is centred at ground level below the trap
            // whatever its height.
            Vector3 effectPosition = new Vector3(base.transform.position.x, 0f, base.transform.position.z);
            // The query radius is read from the SphereCollider on this object; the mask limits
            // hits to enemy army layers.
            Collider[] hits = PhysicsCastingUtil.SphereCast(effectPosition, base.GetComponent<SphereCollider>().radius, Masks.ArmyEnemies);
            if (hits == null || hits.Length == 0)
            {
                return;
            }
            for (int i = 0; i < hits.Length; i++)
            {
                Collider collider = hits[i];
                // Colliders without a BaseUnit, such as scenery on the same layers, are skipped.
                BaseUnit unit = collider.GetComponent<BaseUnit>();
                if (!(null == unit))
                {
                    // Passes 1f and the shared duration, so the freeze and the icicle visual last
                    // equally long.
                    AbilityUtil.ApplyAbilityFreezeEffectOnEnemy(Owner, unit, BaseAbility, 1f, _effectDuration);
                    float scale = unit.IsMonster ? _monsterIcicleScale : _minionIcicleScale;
                    // Unlike the area effect, the icicles carry the trap's own netId rather than
                    // the owner's.
                    EffectManager.Instance.PlayEffectOnClients(EffectType.Icicles, unit.transform.position, scale, _effectDuration, base.netId);
                }
            }
        }
    }
}
