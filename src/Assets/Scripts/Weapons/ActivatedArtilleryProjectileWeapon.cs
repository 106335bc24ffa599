/*
 * Splits artillery firing into two activations. The first enters artillery mode if the cooldown is
 * ready, and the next leaves the mode and fires through the base weapon.
 */
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
	[Skip]
	[JsonObject(MemberSerialization.OptIn)]
	public class ActivatedArtilleryProjectileWeapon : ArtilleryProjectileWeapon
	{
		public override bool TryActivate(bool isFirstExecution, PlayerInputCommandInput input = null)
		{
			return OwningBaseUnit.IsArtilleryMode ? FireArtillery(isFirstExecution, input) : ActivateArtilleryMode();
		}

		private bool FireArtillery(bool isFirstExecution, PlayerInputCommandInput input)
		{
			// Artillery mode is cleared before firing, so the unit leaves it even when the base
			// activation returns false.
			OwningBaseUnit.SetArtilleryMode(false);
			return base.TryActivate(isFirstExecution, input);
		}

		private bool ActivateArtilleryMode()
		{
			if (!Cooldown.IsReady)
			{
				return false;
			}

			// Entering the mode counts as a successful activation, although nothing is fired yet.
			OwningBaseUnit.SetArtilleryMode(true);
			return true;
		}
	}
}
