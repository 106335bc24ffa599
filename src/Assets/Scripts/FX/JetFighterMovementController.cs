/*
 * Drives the jet fighter's vortices particle effect from how fast its rotation is changing, on top
 * of the shared aircraft movement logic. Each movement step first runs the base handling, then
 * reads the absolute DeltaRotationAverage, maps it through the emission curve, scales it by
 * _maxVorticesMultiplier and writes the result as every vortices system's rate over distance. The
 * rotation speed comes from the unit when it is a JetFighter.
 */
using UnityEngine;

namespace Assets.Scripts.FX
{
    public class JetFighterMovementController : BaseAircraftMovementController
    {
        [Header("Vortices Handling")]
        [Space]
        [SerializeField, Tooltip("A curve describing the vortices emission as a function of the rotation acceleration")]
        private AnimationCurve _vorticesEmissionCurve;
        [Tooltip("The vortices effect particle systems")]
        [SerializeField] private ParticleSystem[] _vorticesParticleSystems;

        private ParticleSystem.EmissionModule _emissionModule;

        [Tooltip("A curve describing the vortices emission as a function of the rotation acceleration")]
        [SerializeField] private float _maxVorticesMultiplier = 20f;

        protected override void Awake()
        {
            base.Awake();

            if (_vorticesEmissionCurve == null)
            {
                // With no curve assigned, a linear ramp from (0,0) to (1,1) is used, so an average
                // rotation change of 0.5 gives half of _maxVorticesMultiplier.
                _vorticesEmissionCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            }
        }

        protected override float GetRotationSpeed(BaseUnit unit)
        {
            var jetFighter = unit as JetFighter;

            // Units that are not a JetFighter get a fixed rotation speed of 1.
            if (jetFighter == null)
            {
                return 1f;
            }

            return jetFighter.RotationSpeed;
        }

        public override void HandleAircraftMovement()
        {
            base.HandleAircraftMovement();

            SetVorticesEmission();
        }

        private void SetVorticesEmission()
        {
            // Taking the absolute value makes turns in either direction produce vortices; for
            // example -0.5 with the default curve gives 0.5, and with the multiplier at 20 that is
            // a rate of 10.
            var position0Emission = _vorticesEmissionCurve.Evaluate(Mathf.Abs(DeltaRotationAverage));

            for (int i = 0; i < _vorticesParticleSystems.Length; i++)
            {
                var vorticlesParticleSystem = _vorticesParticleSystems[i];

                // Empty slots in the inspector array are skipped rather than throwing.
                if (vorticlesParticleSystem == null)
                {
                    continue;
                }

                // The emission module is a struct handle; setting rateOverDistance on it writes
                // through to the particle system it came from.
                _emissionModule = vorticlesParticleSystem.emission;
                _emissionModule.rateOverDistance = new ParticleSystem.MinMaxCurve(_maxVorticesMultiplier * position0Emission);
            }
        }
    }
}
