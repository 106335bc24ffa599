/*
 * Resolves an area attack into a list of living Damageables. It casts the physics shape, keeps
 * colliders carrying a live Damageable, gathers any EnergyShield found on those hits, and removes
 * every Damageable a hit shield reports as protected.
 */
using Assets.Scripts.Data;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
	public static class AOEWeaponUtil
	{
		public static List<Damageable> GetValidHitDamageables(Vector3 origin, Quaternion rotation, PhysicsCastData physicsCastData, LayerMask attackLayerMask)
		{
			var hitColliders = PhysicsCastingUtil.Cast(origin, rotation, physicsCastData, attackLayerMask);

			// An empty list rather than null is returned, so callers can iterate the result
			// directly.
			if (hitColliders == null || hitColliders.Length == 0)
			{
				return new List<Damageable>();
			}
			var validHitDamageables = GetDamageablesFromColliders(hitColliders);
			var hitEnergyShields = GetHitEnergyShields(validHitDamageables);
			RemoveDamageablesProtectedByEnergyShield(hitEnergyShields, validHitDamageables);
			return validHitDamageables;
		}

		private static List<EnergyShield> GetHitEnergyShields(List<Damageable> validHitDamageables)
		{
			// Stays null when no hit carries a shield, which spares an allocation;
			// RemoveDamageablesProtectedByEnergyShield treats null as nothing to remove.
			List<EnergyShield> energyShields = null;
			foreach (var damageable in validHitDamageables)
			{
				var energyShield = damageable.GetComponent<EnergyShield>();
				if (energyShield == null)
				{
					continue;
				}
				
				if (energyShields == null)
				{
					energyShields = new List<EnergyShield>();
				}
				energyShields.Add(energyShield);
			}
			return energyShields;
		}

		private static List<Damageable> GetDamageablesFromColliders(Collider[] hitColliders)
		{
			var validHitDamageables = new List<Damageable>();
			foreach (var hit in hitColliders)
			{
				var damageable = hit.GetComponent<Damageable>();
				// Colliders without a Damageable and dead ones are skipped; a Damageable reached
				// through several colliders is added once per collider.
				if (damageable == null || !damageable.IsAlive)
				{
					continue;
				}

				validHitDamageables.Add(damageable);
			}
			return validHitDamageables;
		}

		private static void RemoveDamageablesProtectedByEnergyShield(List<EnergyShield> energyShields, List<Damageable> validHitDamageables)
		{
			if (energyShields == null)
			{
				return;
			}

			foreach (var energyShield in energyShields)
			{
				var shieldedRiderDamageables = energyShield.GetProtectedDamageables();
				if (shieldedRiderDamageables == null)
				{
					continue;
				}

				foreach (var rider in shieldedRiderDamageables)
				{
					// List.Remove deletes only the first match, and a protected rider that was not
					// hit is simply ignored.
					validHitDamageables.Remove(rider);
				}
			}
		}
	}
}
