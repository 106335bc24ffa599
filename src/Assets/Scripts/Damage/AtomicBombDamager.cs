/*
 * A coroutine that applies explosive damage several times at one centre, widening the radius on
 * each pass and waiting between passes; it has to be run with StartCoroutine.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Damage
{
	public static class AtomicBombDamager
	{		
		public static IEnumerator Damage(BaseAbility ability, Vector3 blastCenterPosition, float blastRadius, float explosionDamage,
			int explosionIterations, float iterationRadiusIncreasePercent, float iterationDelay, int? damageMask = null,
			BaseUnit damager = null, AnimationCurve damageFalloffCurve = null)
		{
			// A count, growth or delay that is zero or negative logs an error and ends the
			// coroutine without dealing damage.
			if (explosionIterations <= 0 || iterationRadiusIncreasePercent <= 0 || iterationDelay <= 0)
			{
				Debug.LogErrorFormat("Invalid arguemnts for atomic bomb damage: Iterations: {0} Radius increase: {1} Delay: {2}",
					explosionIterations, iterationRadiusIncreasePercent, iterationDelay);
				yield break;
			}

			
			for (int iterationIndex = 0; iterationIndex < explosionIterations; iterationIndex++)
			{
				// Growth is linear in the base radius: with base 10 and an increase of 0.5, the
				// radii are 10, 15 and 20.
				var radius = blastRadius + blastRadius * iterationIndex * iterationRadiusIncreasePercent;
				
				DamageManager.ApplyExplosiveDamage(ability, blastCenterPosition, radius, explosionDamage, damageMask , damager, damageFalloffCurve);
				// The delay also follows the last pass.
				yield return new WaitForSeconds(iterationDelay);
			}
		}
	}
}
