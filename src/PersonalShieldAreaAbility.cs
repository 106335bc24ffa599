/*
 * An area ability shields every unit the base area logic finds in range, with lag compensation. On
 * clients it shows a shield-zone effect sized to the cast sphere's radius.
 */
using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

[Skip]
[JsonObject(MemberSerialization.OptIn)]
[RequireComponent(typeof(PhysicsCastData))]
public class PersonalShieldAreaAbility : BaseAreaOfEffectAbility
{
    [SerializeField, Range(0.1f, 5f), JsonProperty, Tooltip("The duration of shield to apply to all units in area")]
    private float _shieldDuration;

    protected override bool ShouldLagCompensate => true;

    protected override void ActivateLogicOnUnitInRange(BaseUnit unit)
    {
        // Each unit in range gets the same duration. The owning unit and this ability are passed
        // along as the shield's source.
        unit.Shield(_shieldDuration, OwningBaseUnit, this);
    }

    protected override void ActivateClientEffects(PlayerInputCommandInput input)
    {
        base.ActivateClientEffects(input);
        // The effect is placed at this ability's position and scaled by
        // PhysicsCastData.SphereRadius, so the visual matches the cast area.
        EffectManager.Instance.InstantiateAndPlayEffect(EffectType.PersonalShieldZone, transform.position, PhysicsCastData.SphereRadius);
    }
}
