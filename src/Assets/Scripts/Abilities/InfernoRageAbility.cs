/*
 * Self-buff whose client effects play the ability model's Play animation, set the unit's Rage
 * animator flag and give its material the ability's fresnel colour, then turn the Rage flag off
 * through a promise once BuffDuration has elapsed.
 */
using Assets.Scripts.Networking.V2.Player;
using UnityEngine;
using Assets.Scripts.Utils;

namespace Assets.Scripts.Abilities
{
    public class InfernoRageAbility : SelfBuffAbility
    {
        protected override void ActivateClientEffects(PlayerInputCommandInput input)
        {
            BaseAbilityModel.ActivateAnimation(AnimatorConsts.AnimatorParameterName.Play);
            OwningBaseUnit.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.Rage, true);
            OwningBaseUnit.BaseUnitModel.MaterialController.SetMaterialProperty(MaterialProperty.FresnelColor, BaseAbilityModel.EffectColor);
            // Schedules OnRageEnded to run BuffDuration seconds after the effects start.
            PromiseUtils.WaitFor(BuffDuration).Done(OnRageEnded);
        }

        private void OnRageEnded()
        {
            OwningBaseUnit.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.Rage, false);       
        }
    }
}
