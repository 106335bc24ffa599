/*
 * A duration flamethrower used by bruisers. When client effects activate, it resizes the flame
 * breath transform on the owner's BruiserModel according to who is watching. Owners whose model is
 * not a BruiserModel get only the base effects.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Newtonsoft.Json;

namespace Assets.Scripts.Weapons
{
    [Beebyte.Obfuscator.Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class FlameBreathWeapon : DurationFlamethrowerWeapon
    {
        protected override void ActivateClientEffects(PlayerInputCommandInput input)
        {
            base.ActivateClientEffects(input);
            var bruiserModel = OwningBaseUnit.BaseUnitModel as BruiserModel;
            if (bruiserModel == null)
                return;

            // The scale is the Self multiplier when this weapon is the local player's own. It is
            // the Army multiplier when there is no local player or unit, or when the local unit is
            // army. Otherwise it stays at 1.
            var flameBreathScale = 1f;
            if (isMine)
                flameBreathScale = EffectManager.Instance.BruiserFlameBreathScaleMultiplayerSelf;
            else if (PlayerControllerClient.Me == null || 
                     PlayerControllerClient.Me.Unit == null || 
                    (PlayerControllerClient.Me.Unit != null && PlayerControllerClient.Me.Unit.IsArmy))
                flameBreathScale = EffectManager.Instance.BruiserFlameBreathScaleMultiplayerArmy;

            // The scale is uniform, for example a multiplier of 1.5 gives (1.5, 1.5, 1.5).
            bruiserModel.FlameBreathTransform.localScale = Vector3Util.One * flameBreathScale;
        }
    }
}
