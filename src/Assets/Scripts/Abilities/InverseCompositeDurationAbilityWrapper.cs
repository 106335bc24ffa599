/*
 * Forwards its activation and each tick to a nested CompositeDurationAbility assigned in the
 * inspector, and produces no client effects of its own.
 */
using Assets.Scripts.Networking.V2.Player;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities {
    [JsonObject(MemberSerialization.OptIn)]
    [Skip]
    public class InverseCompositeDurationAbilityWrapper : BaseAbility {
        [Tooltip("The nested composite ability to wrap")]
        [SerializeField]
        private CompositeDurationAbility _compositeDurationAbility;

        protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input) {
            // Activation is handed over as a TryActivate call carrying only the first-execution
            // flag, and the input is not passed on.
            _compositeDurationAbility.TryActivate(isFirstExecution);
        }

        protected override void ActivateClientEffects(PlayerInputCommandInput input) {
            //noop
        }

        protected override void InternalTick(bool isFirstExecution) {
            // The wrapper's own base tick runs first, then the wrapped ability's tick, with the
            // same first-execution flag.
            base.InternalTick(isFirstExecution);
            _compositeDurationAbility.Tick(isFirstExecution);

        }
	}
}
