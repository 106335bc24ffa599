/*
 * Drives the visuals of an ability: an animator trigger and groups of particle systems. The
 * while-active systems have two timing paths. One is a caller-run coroutine that plays them for a
 * fixed duration. The other is a self-started timeout whose remaining lifetime can be reset while
 * it runs, and which also starts and fades the trail systems. The other helpers play, stop, emit
 * into or delay single systems and arrays. Type and effect color are exposed so the model can be
 * looked up through IResource.
 */
using System.Collections;
using UnityEngine;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;

namespace Assets.Scripts.Abilities
{
	public class BaseAbilityModel : MonoBehaviour, IResource<AbilityType>
	{
		[Tooltip("The type of this ability model (to be recognized throughout our logic)")]
		[SerializeField]
		private AbilityType _type;

		[Tooltip("Color value to be applied to a color property of a material")]
		[SerializeField]
		private Color _effectColor = Color.white;

		[Tooltip("Particle systems that should emit while this ability is active (relevant for duration based abilities")]
		[SerializeField]
		private ParticleSystem[] _whileActiveParticleSystems;

		[Tooltip("Particle systems that implement Trail functionality and should emit one particle while this ability is active")]
		[SerializeField]
		private ParticleSystem[] _trailParticleSystems;

		[Tooltip("The animator that should play its Play trigger when this ability is activated")]
		[SerializeField]
		private Animator _animator;

		/// <summary>
		/// Added to every requested lifetime so the systems run slightly past the requested time.
		/// </summary>
		private const float WHILE_ACTIVE_LIFETIME_BUFFER = 0.05f;
		/// <summary>
		/// Non-null only while WhileActiveParticleSystemsTimeout runs; it stops a second timeout
		/// from starting.
		/// </summary>
		private Coroutine _whileActiveParticleSystemCoroutine;
		private float _whileActiveParticleSystemLifetime;

		public Color EffectColor => _effectColor;
		public AbilityType Type => _type;

		/// <summary>
		/// With no animator assigned, this logs an error and does nothing.
		/// </summary>
		public void ActivateAnimation(AnimatorConsts.AnimatorParameterName triggerName)
		{
			if (_animator == null)
			{
				Debug.LogErrorFormat("Tried to activate animator on ability {0}'s ability model but the animator field is empty", Type);
				return;
			}

			_animator.TrySetTrigger(triggerName);
		}

		/// <summary>
		/// The caller must start this as a coroutine. It is separate from the timeout path and is
		/// not tracked by _whileActiveParticleSystemCoroutine.
		/// </summary>
		public IEnumerator ActivateWhileActiveParticleSystems(float duration)
		{
			PlayParticleSystems(_whileActiveParticleSystems);

			yield return new WaitForSeconds(duration);

			StopParticleSystems(_whileActiveParticleSystems);
		}

		/// <summary>
		/// Overwrites rather than adds: a call with 2 while 1.5 s remain resets the countdown to
		/// 2.05 s. Only the first call starts the coroutine; later calls just retime it.
		/// </summary>
		public void SetLifetimeWhileActiveParticleSystems(float lifetime)
		{
			_whileActiveParticleSystemLifetime = WHILE_ACTIVE_LIFETIME_BUFFER + lifetime;

			if (_whileActiveParticleSystemCoroutine == null)
			{
				_whileActiveParticleSystemCoroutine = StartCoroutine(WhileActiveParticleSystemsTimeout());
			}
		}

		private IEnumerator WhileActiveParticleSystemsTimeout()
		{
			PlayParticleSystems(_whileActiveParticleSystems);
			PlayTrailParticleSystems(_trailParticleSystems);

			// The countdown drops by the frame time once per frame, so a lifetime of 3.05 at 60
			// fps ends after about 183 frames.
			while (_whileActiveParticleSystemLifetime > 0f)
			{
				_whileActiveParticleSystemLifetime -= Time.deltaTime;

				yield return null;
			}

			_whileActiveParticleSystemLifetime = 0f;

			StopParticleSystems(_whileActiveParticleSystems);
			StopTrailParticleSystems(_trailParticleSystems);

			// Cleared last so that the next SetLifetimeWhileActiveParticleSystems call starts a
			// fresh cycle.
			_whileActiveParticleSystemCoroutine = null;
		}

		protected void PlayTrailParticleSystems(ParticleSystem[] particleSystems)
		{
			for (int i = 0; i < particleSystems.Length; i++)
			{
				ParticleSystem system = particleSystems[i];
				system.StartTrail();
			}
		}

		protected void StopTrailParticleSystems(ParticleSystem[] particleSystems)
		{
			for (int i = 0; i < particleSystems.Length; i++)
			{
				ParticleSystem system = particleSystems[i];
				system.FadeTrail(0.0025f);
			}
		}

		protected void PlayParticleSystems(ParticleSystem[] particleSystems)
		{
			for (int i = 0; i < particleSystems.Length; i++)
			{
				ParticleSystem system = particleSystems[i];
				system.Play();
			}
		}

		protected void StopParticleSystems(ParticleSystem[] particleSystems)
		{
			for (int i = 0; i < particleSystems.Length; i++)
			{
				ParticleSystem system = particleSystems[i];
				system.Stop();
			}
		}

		/// <summary>
		/// A non-zero delay is rerouted through the delayed coroutine, which calls back here with
		/// delay 0. A non-zero duration overwrites main.duration. An emitAmount of 0 means Play;
		/// any other count emits that many particles at once.
		/// </summary>
		protected void ActivateParticleSystem(ParticleSystem system, int emitAmount, float duration = 0, float delay = 0)
		{
			if (!delay.Equals(0))
			{
				StartCoroutine(ActivateParticleSystemDelayed(system, emitAmount, duration, delay));
				return;
			}

			if (!duration.Equals(0))
			{
				ParticleSystem.MainModule main = system.main;
				main.duration = duration;
			}

			if (emitAmount == 0)
			{
				system.Play();
			}
			else
			{
				system.Emit(emitAmount);
			}
		}

		protected IEnumerator ActivateParticleSystemDelayed(ParticleSystem system, int emitAmount, float duration = 0, float delay = 0)
		{
			yield return new WaitForSeconds(delay);

			// zero out the delay
			ActivateParticleSystem(system, emitAmount, duration, 0);
		}

		protected void ActivateParticleSystems(ParticleSystem[] particleSystems, int[] emitAmounts, float duration = 0, float delay = 0)
		{
			for (int i = 0; i < particleSystems.Length; i++)
			{
				ParticleSystem system = particleSystems[i];
				if (system == null)
				{
					Debug.LogWarningFormat("Particle system field not set on base ability model for ability type {0}", Type);
					continue;
				}

				// If emitAmounts is shorter than the systems array, the extra systems are skipped
				// with a warning: 3 systems and 2 amounts activate only the first two.
				if (i + 1 > emitAmounts.Length)
				{
					Debug.LogWarningFormat("Particle system Emit Amount field not set on base ability model for ability type {0}", Type);
					continue;
				}

				ActivateParticleSystem(system, emitAmounts[i], duration, delay);
			}
		}
	}
}
