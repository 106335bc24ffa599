/*
 * An area ability that pushes each unit in range away from its centre, with lag compensation. The
 * force can fall off linearly with distance. On clients it plays a particle effect scaled to the
 * cast radius.
 */
using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Data;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using JetBrains.Annotations;
using UnityEngine;

[Skip]
[UsedImplicitly]
[JsonObject(MemberSerialization.OptIn)]
[RequireComponent(typeof(PhysicsCastData))]
public class PushAbility : BaseAreaOfEffectAbility
{
    [Tooltip("The maximum force to push units away from the center")]
    [Range(1f, 500f)]
    [JsonProperty]
    [SerializeField]
    private float _pushForce;
    [SerializeField]
    [Tooltip("The effect's main particle system")]
    private ParticleSystem _pushParticleSystem;
    [Tooltip("Should units near the center be pushed stronger than ones farther away")]
    [JsonProperty]
    [SerializeField]
    private bool _linearDistanceFalloff = true;
    [Tooltip("The base scale for the particle system (the matching scale for a range one pushback effect")]
    [SerializeField]
    private float _pushParticleSystemBaseScale = 0.05833333f;

    protected override bool ShouldLagCompensate
    {
        get { return true; }
    }

    protected override void ActivateLogicOnUnitInRange(BaseUnit unit)
    {
        var delta = unit.transform.position - transform.position;
        var currentPushForce = _pushForce;
        if (_linearDistanceFalloff)
        {
            // Example: with force 100 and range 4, a unit 1 away gets 100 * (1 - 0.25) = 75. At or
            // beyond the range the result is zero or less.
            currentPushForce *= (1f - delta.magnitude/PhysicsCastData.ActualRange);
        }

        // Skips units at or past the range edge, and any force that is not positive.
        if (currentPushForce <= 0)
        {
            return;
        }

        // ToVector2 flattens the direction to two axes. A unit exactly at the centre gets a zero
        // direction and so no push.
        unit.SetForcedVelocity(delta.normalized.ToVector2() * currentPushForce);
    }

    protected override void ActivateClientEffects(PlayerInputCommandInput input = null)
    {
        base.ActivateClientEffects(input);

        _pushParticleSystem.transform.localScale = Vector3.one * _pushParticleSystemBaseScale * PhysicsCastData.SphereRadius;
        _pushParticleSystem.Play(true);
    }
}
