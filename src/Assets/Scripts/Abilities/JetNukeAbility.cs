/*
 * Timed projectile weapon that, after firing, stops the owning jet and locks its ability input for
 * _rotationTime, then reverses its heading once that much active time has passed. Only the server
 * and the owning client change unit state.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    [JsonObject(MemberSerialization.OptIn)]
    [Skip]
    public class JetNukeAbility : TimedProjectileWeapon
    {
        [JsonProperty]
        [Range(.2f, 3f)]
        [SerializeField]
        [Tooltip("How long it takes for the jet to turn around 180 degrees")]
        private float _rotationTime = 1;

        protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input) {
            base.FireWeapon(isFirstExecution, input);

            // Other clients run only the base firing, so the stop, the lock and the turn are
            // applied on the server and the owner alone.
            if (!isServer && !isMine) {
                return;
            }

            // A speed modifier of 0 holds the unit in place during the turn, and the input lock of
            // value 1 blocks other abilities for the same span.
            OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.Speed, _rotationTime, 0f);
            OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.AbilityInputLock, _rotationTime, 1f);
        }

        protected override void InternalTick(bool isFirstExecution)
        {
            base.InternalTick(isFirstExecution);

            // The flip is applied only when DidActiveTimeJustPassed reports _rotationTime; with
            // the default of 1, the facing reverses one second into the active time.
            if ((!isServer && !isMine) || !DidActiveTimeJustPassed(_rotationTime)) {
                return;
            }

            OwningBaseUnit.transform.forward = -OwningBaseUnit.transform.forward;      
        }
    }
}
