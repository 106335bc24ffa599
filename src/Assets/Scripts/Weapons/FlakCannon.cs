/*
 * A flamethrower variant with extra client visuals. Its client effects also fire the flak shooting
 * animation trigger, and they play the weapon model's muzzle particles when the owning unit is not
 * the local player's.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    [JsonObject(MemberSerialization.OptIn)]
    [Beebyte.Obfuscator.Skip]
    public class FlakCannon : FlamethrowerWeapon
    {
        protected override void ActivateClientEffects(PlayerInputCommandInput input = null)
        {
            base.ActivateClientEffects(input);

            OwningBaseUnit.ModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.ShootFlak]);

            // Muzzle particles are played here only for remote units.
            if (OwningBaseUnit != null && false == OwningBaseUnit.IsMine)
                BaseWeaponModel.ActivateMuzzleParticleSystems();
        }
    }
}
