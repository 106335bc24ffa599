/*
 * An ability shields its own unit for a set duration on the server, and plays a looping start
 * sound of the same length on the client.
 */
using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
[Skip]
public class PersonalShieldAbility : BaseAbility
{
    [SerializeField, JsonProperty, Range(0.1f, 10f), Tooltip("How long will the unit be shielded")]
    private float _duration = 5f;

    protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
    {
        // Only the server's first execution applies the shield, with the unit recorded as both
        // target and source.
        if (!isServer || !isFirstExecution) return;
        OwningBaseUnit.Shield(_duration, OwningBaseUnit, this);
    }

    protected override void ActivateClientEffects(PlayerInputCommandInput input)
    {
        TryPlaySound(AbilitySoundType.StartLoop, _duration);
    }
}
