/*
 * Adds the client-side look of a self buff. When the ability has a visual effect, it starts the
 * unit model's stimpack shader effect with the three tuning values below, plus the ability model's
 * while-active particle systems. Both run for BuffDuration.
 */
using Assets.Scripts.Networking.V2.Player;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class StimpackAbility : SelfBuffAbility
    {
        [Tooltip("The stimpack ability effect fresnel strength")]
        [SerializeField]
        private float _effectFresnelStrength = 0.55f;

        [Tooltip("The stimpack ability effect fresnel loop duration")]
        [SerializeField]
        private float _effectFresnelLoopDuration = 0.75f;

        [Tooltip("The stimpack ability effect uv offset additive opacity")]
        [SerializeField]
        private float _effectUvOffsetAdditiveOpacity = 0.85f;

        protected override void ActivateClientEffects(PlayerInputCommandInput input)
        {
            // When HasVisualEffect is false, neither coroutine starts.
            if (HasVisualEffect == false)
            {
                return;
            }

            StartCoroutine(OwningBaseUnit.BaseUnitModel.ActivateStimpackEffect(BuffDuration, _effectFresnelStrength, _effectFresnelLoopDuration, _effectUvOffsetAdditiveOpacity));
            StartCoroutine(BaseAbilityModel.ActivateWhileActiveParticleSystems(BuffDuration));
        }
    }
}
