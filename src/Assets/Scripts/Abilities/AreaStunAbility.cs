/*
 * Area ability that stuns enemies. For each unit passed to ActivateLogicOnUnitInRange it applies a
 * stun of _stunDuration seconds through AbilityUtil, with the owner as the source. On clients it
 * shows an electric shock effect scaled by the cast's actual range and passed the owner's model.
 */
using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class AreaStunAbility : BaseAreaOfEffectAbility
    {
        [SerializeField]
        [Tooltip("How long should units be stunned for")]
        [Range(0.1f, 5)]
        private float _stunDuration = 2f;

        protected override bool ShouldLagCompensate => true;

        protected override void ActivateLogicOnUnitInRange(BaseUnit unit)
        {
            AbilityUtil.ApplyStunOnEnemy(OwningBaseUnit, unit, this, _stunDuration);
        }

        protected override void ActivateClientEffects(PlayerInputCommandInput input)
        {
            // Skips the effect when no EffectManager exists or the owner is gone, since both are
            // dereferenced below.
            if (EffectManager.Instance == null || OwningBaseUnit == null)
                return;

            EffectManager.Instance.SpawnNetworkedScaledEffect(EffectType.ElectricShock, Vector3.zero, PhysicsCastData.ActualRange,
                OwningBaseUnit.IsMine, Quaternion.identity, OwningBaseUnit.Model);
        }
    }
}
