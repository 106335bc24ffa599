/*
 * Buffs allies and debuffs other units on the server. A target already marked as buffed is
 * reported for ignoring. Otherwise the ally or enemy modifier list is applied for BuffDuration,
 * scaled by BuffMultiplier, and the target is registered with the owner. On clients, it adds a
 * beam effect from the owner's model to the targeted unit's model.
 */
using Assets.Scripts.Abilities.Buffs;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Units;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Class to control the buffing abilities of a unit
/// </summary>
[Skip]
[JsonObject(MemberSerialization.OptIn)]
public class StatBuffAbility : BaseBuffAbility
{
    [JsonProperty]
    [SerializeField]
    private UnitTemporalStatModifier[] _buffEffects;

    [SerializeField]
    [JsonProperty]
    private UnitTemporalStatModifier[] _debuffEffects;

    /// <summary>
    /// Desired offset of the effect (used to bring it over terrain geometry
    /// </summary>
    [Tooltip("Desired offset of the effect (used to bring it over terrain geometry")]
    [SerializeField]
    private float _effectHeightOffset = 1;

    protected override bool InternalShouldIgnoreEvaluationFunction(Transform targetToCheck, BaseUnit unit)
    {
        // Reports any unit still marked as buffed, the mark that MarkAsBuffed sets below.
        return unit.IsBuffed;
    }

    protected override void ActivateServerBuffLogic(BaseUnit targettedUnit)
    {
        // Allies get _buffEffects; every other unit gets _debuffEffects.
        if (OwningBaseUnit.IsAlliedWith(targettedUnit))
        {
            ApplyBuff(targettedUnit, true, _buffEffects);
        }
        else
        {
            ApplyBuff(targettedUnit, false, _debuffEffects);
        }
    }

    /// <summary>
    /// Processes and applies the buffs on the target unit
    /// </summary>
    private void ApplyBuff(BaseUnit targettedUnit, bool isAlly, UnitTemporalStatModifier[] buffEffects)
    {
        if (buffEffects == null || buffEffects.Length == 0)
        {
            // With no effects for this side, the cooldown is reset and nothing is marked or
            // applied.
            Cooldown.Reset();
            return;
        }

        targettedUnit.MarkAsBuffed(BuffDuration);
        targettedUnit.CallRpcBuffReceived(isAlly, BuffDuration);

        foreach (UnitTemporalStatModifier iteBuffModifierConfig in buffEffects)
        {
            // Each modifier is scaled, e.g. 0.2 with a multiplier of 1.5 adds 0.3 for
            // BuffDuration.
            targettedUnit.TemporalStatModifiers.AddTemporalStatModifier(iteBuffModifierConfig.StatModifierType, BuffDuration, iteBuffModifierConfig.Modifier * BuffMultiplier);
        }

        if (OwningBaseUnit != null)
        {
            OwningBaseUnit.RegisterBuffedAlly(targettedUnit, this, BuffDuration);
        }
    }

    protected override void ActivateClientEffects(PlayerInputCommandInput input)
    {
        base.ActivateClientEffects(input);

        if (AutoAimComponent.TargetedTransform != null)
        {
            var unitModel = AutoAimComponent.TargetedTransform.GetComponentInChildren<BaseUnitModel>();
            if (unitModel != null)
            {
                // The beam starts _effectHeightOffset above the owner's model. It ends at the
                // target's height plus the larger of the offset and that height: with an offset of
                // 1, a target at y 0.5 ends at 1.5 and a target at y 3 ends at 6.
                EffectManager.Instance.SpawnFromToEffect(EffectType.BuffBeam, OwningBaseUnit.BaseUnitModel.transform.position + (Vector3.up * _effectHeightOffset), unitModel.transform.position + (Vector3.up * Mathf.Max(_effectHeightOffset, unitModel.transform.position.y)));
            }
        }
    }
}
