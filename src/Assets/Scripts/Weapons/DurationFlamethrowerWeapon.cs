/*
 * A flamethrower that fires one timed burst per activation. It waits _startDelay seconds, then
 * ticks damage every _damageInterval seconds until _duration seconds have passed. FireWeapon only
 * starts the FireDamageInterval coroutine. Each tick runs FireLogic where it may deal damage and
 * replays the client effects. IsCurrentlyActive is cleared when the loop ends, not by the ability
 * deactivation check, which is left empty.
 */
using System.Collections;
using Assets.Scripts.Networking.V2.Player;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    [Beebyte.Obfuscator.Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class DurationFlamethrowerWeapon : FlamethrowerWeapon
    {
        [SerializeField, Tooltip("The duration of the flamethrower"), JsonProperty]
        private float _duration = 4f;

        [SerializeField, JsonProperty, Tooltip("The tick damage interval")]
        private float _damageInterval = 0.1f;

        [SerializeField, Tooltip("The delay before we start the flamethrower"), JsonProperty]
        private float _startDelay = 1f;

        private Coroutine _stopFxCoroutine;

        protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input)
        {
            // Only the first execution starts the coroutine. Later executions of the same command
            // return without doing anything, so a second overlapping burst is not started from
            // here.
            if (isFirstExecution)
                StartCoroutine(FireDamageInterval(input, _startDelay));
        }

        /// <summary>
        /// Replaced with nothing. Active state is instead cleared at the end of FireDamageInterval.
        /// </summary>
        protected override void SetupAbilityDeactivationCheck()
        {
        }

        private IEnumerator FireDamageInterval(PlayerInputCommandInput input, float waitTime)
        {
            yield return new WaitForSeconds(waitTime);

            var time = 0f;
            while (time < _duration)
            {
                // The burst stops as soon as the owner's Damageable reports it is no longer alive.
                if (!OwningBaseUnit.Damageable.IsAlive)
                    yield break;

                var intervalStartTime = Time.time;
                // The server always applies the tick. A client applies it only for a unit it owns.
                if (isServer || isClient && OwningBaseUnit.IsMine)
                    FireLogic(input);

                if (isClient)
                    base.ActivateClientEffects();

                yield return new WaitForSeconds(_damageInterval);

                // Time is counted from the real elapsed time of each tick, so frame overrun
                // shortens the burst. With 4s and 0.1s, a burst that lands ticks exactly on time
                // gives 40 ticks. Slower ticks give fewer.
                time += Time.time - intervalStartTime;
            }

            IsCurrentlyActive = false;
        }
    }
}
