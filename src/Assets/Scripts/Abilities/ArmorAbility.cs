/*
 * Client visuals for the armor buff: plays the ability model's animation, tints the owner's
 * fresnel color with the effect color, and holds the Armor animator bool true until a BuffDuration
 * promise resolves and OnArmorEnded clears it.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;

namespace Assets.Scripts.Abilities
{
    public class ArmorAbility : SelfBuffAbility
    {
        protected override void ActivateClientEffects(PlayerInputCommandInput input)
        {
            BaseAbilityModel.ActivateAnimation(AnimatorConsts.AnimatorParameterName.Play);

            OwningBaseUnit.BaseUnitModel.MaterialController.SetMaterialProperty(MaterialProperty.FresnelColor, BaseAbilityModel.EffectColor);

            OwningBaseUnit.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.Armor, true);

            PromiseUtils.WaitFor(BuffDuration).Done(OnArmorEnded);
        }

        private void OnArmorEnded()
        {
            OwningBaseUnit.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.Armor, false);
        }
    }
}
