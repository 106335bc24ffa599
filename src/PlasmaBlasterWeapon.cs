/*
 * Delays a timed projectile shot by a charge-up time. FireWeapon only locks movement and starts
 * the warmup effects. The base shot fires from InternalTick once the active time passes the
 * charge-up.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using JetBrains.Annotations;
using UnityEngine;

[Skip]
[UsedImplicitly]
[JsonObject(MemberSerialization.OptIn)]
public class PlasmaBlasterWeapon : TimedProjectileWeapon
{
    [SerializeField]
    [Tooltip("The time it takes for the shot to charge before firing")]
    [Range(0f, 5f)]
    [JsonProperty]
    private float _chargeupTime = 1f;

    protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input = null)
    {
        if (isMine || isServer)
        {
            // Runs on the owner and on the server, so both apply the same movement lock for the
            // charge duration.
            OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.MovementInputLock, _chargeupTime, 1f);
        }

        if (isClient)
        {
            if (isMine)
            {
                SetRangeIndicatorForcfullyActive(true);
            }

            BaseWeaponModel.ActivateWarmupParticleSystems(_chargeupTime);
        }
    }

    protected override void InternalTick(bool isFirstExecution)
    {
        base.InternalTick(isFirstExecution);

        if (!DidActiveTimeJustPassed(_chargeupTime))
        {
            return;
        }

        // Runs the base fire that FireWeapon skipped, then turns off the range indicator that
        // FireWeapon forced on.
        base.FireWeapon(isFirstExecution, null);
        if (isMine)
        {
            SetRangeIndicatorForcfullyActive(false);
        }
    }
}
