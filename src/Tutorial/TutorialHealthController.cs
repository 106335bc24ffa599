/*
 * Keeps a damageable unit alive during the tutorial by holding its health at a floor ratio. Setup
 * checks that the tutorial is active and a Damageable is present, stores the settings and
 * subscribes to health changes. When health drops to or below the floor, it restores a dead unit
 * to the floor, optionally forces regeneration and grants temporary invulnerability.
 */
using Assets.Scripts.Tutorial;
using UnityEngine;

namespace Tutorial {
	public class TutorialHealthController : MonoBehaviour {
		float _minimumAllowedHealthRatio;
		float _invulnerabilityDuration;
		bool _shouldForceRegeneration;

		Damageable _damageable;
		PassiveHealthRegeneration _passiveHealthRegeneration;

		/// <summary>
		/// Without the tutorial active or a Damageable on this object, the component destroys
		/// itself and never subscribes.
		/// </summary>
		public void Setup(float minimumAllowedHealthRatio, float invulernabilityDuration = 10f, bool shouldForceRegeneration = false) {
			if(!TutorialFlowManager.IsTutorialActive) {
				Debug.LogError("Tried to Setup TutorialHealthController not in tutorial environment");
				Destroy(this);

				return;
			}

			_damageable = GetComponent<Damageable>();

			if(_damageable == null) {
				Debug.LogError("Unable to setup TutorialHealthController because there Damageable is null");
				Destroy(this);

				return;
			}

			_passiveHealthRegeneration = _damageable.GetComponent<PassiveHealthRegeneration>();

			_minimumAllowedHealthRatio = minimumAllowedHealthRatio;
			_invulnerabilityDuration = invulernabilityDuration;
			// Regeneration is forced only when a PassiveHealthRegeneration component exists.
			_shouldForceRegeneration = _passiveHealthRegeneration != null && shouldForceRegeneration;

			_damageable.HealthChanged += OnHealthChanged;
		}

		/// <summary>
		/// Example: with a floor of 0.3 and health dropping to 0, health is set to 0.3 ×
		/// StartingLife and the unit stays invulnerable for 10 seconds by default. Health between 0
		/// and the floor is kept but still triggers invulnerability.
		/// </summary>
		void OnHealthChanged(Damageable damageable, float f) {
			if(damageable.LifeRatio > _minimumAllowedHealthRatio || damageable.IsInvulnerable) {
				return;
			}

			if(damageable.LifeRatio <= 0) {
				damageable.SetHealth(_minimumAllowedHealthRatio * damageable.StartingLife, damageable.StartingLife);
			}

			if(_shouldForceRegeneration) {
				_passiveHealthRegeneration.ForceHealthRegenerationActivation();
			}

			_damageable.SetInvulnerability(true);

			// Invoke looks the method up by its string name, so renaming SetVulnerable breaks this
			// call.
			Invoke("SetVulnerable", _invulnerabilityDuration);
		}

		void SetVulnerable() {
			_damageable.SetInvulnerability(false);
		}

		/// <summary>
		/// _damageable is null when Setup exited early, so there is no handler to remove.
		/// </summary>
		void OnDestroy() {
			CancelInvoke();

			if(_damageable == null) {
				return;
			}

			_damageable.HealthChanged -= OnHealthChanged;
		}
	}
}
