/*
 * Plays the client side of an acid spit: the spit animation trigger, warmup particles, and a
 * delayed droplet shot toward the aim point.
 */
using Assets.Scripts.AbilityModels;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
	public class AcidSpitWeapon : ActivatedTapArtilleryProjectileWeapon
	{
		private AcidSpitModel _acidSpitModel;

		protected override void ActivateClientEffects(PlayerInputCommandInput input)
		{
			OwningBaseUnit.ModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Spit);
			BaseWeaponModel.ActivateWarmupParticleSystems(_activationDelayTime);

			// The cast result is cached on first success. If the model is not an AcidSpitModel,
			// the animation and particles still play but no droplet is fired, and the cast is
			// retried on the next activation.
			if (_acidSpitModel == null)
			{
				_acidSpitModel = BaseWeaponModel as AcidSpitModel;
				if (_acidSpitModel == null)
				{
					return;
				}
			}

			// Travel time is computed from the unit's current position with FireSpeed and
			// MinimumFireTimeOfTravel, so the droplet lands in step with the projectile.
			StartCoroutine(_acidSpitModel.ShootDropletDelayed(AimPosition, Vector3.Distance(AimPosition, OwningBaseUnit.transform.position), ArtilleryCrosshair.GetProjectileTravelTime(OwningBaseUnit.transform.position, AimPosition, FireSpeed, MinimumFireTimeOfTravel), _activationDelayTime));
		}
	}
}
