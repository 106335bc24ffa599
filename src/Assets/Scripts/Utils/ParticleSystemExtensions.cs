using System.Runtime.CompilerServices;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Trails and bursts of the ability effects. Fading or nullifying shortens the lifetime of what
    /// the system emits; starting the trail again gives it back its own lifetime.
    /// </summary>
    public static class ParticleSystemExtensions
    {
        private static readonly ConditionalWeakTable<ParticleSystem, StrongBox<ParticleSystem.MinMaxCurve>> OwnLifetimes =
            new ConditionalWeakTable<ParticleSystem, StrongBox<ParticleSystem.MinMaxCurve>>();

        public static void StartTrail(this ParticleSystem system)
        {
            StrongBox<ParticleSystem.MinMaxCurve> ownLifetime;
            if (OwnLifetimes.TryGetValue(system, out ownLifetime))
            {
                system.main.startLifetime = ownLifetime.Value;
                OwnLifetimes.Remove(system);
            }
            system.Play();
        }

        /// <summary>
        /// Stops emitting, and what is left of the trail lives at most fadeTime.
        /// </summary>
        public static void FadeTrail(this ParticleSystem system, float fadeTime)
        {
            StopWithLifetime(system, fadeTime);
        }

        /// <summary>
        /// Stops the system and ends its particles at once.
        /// </summary>
        public static void NullifyAllParticleLifetimes(this ParticleSystem system)
        {
            StopWithLifetime(system, 0f);
        }

        private static void StopWithLifetime(ParticleSystem system, float lifetime)
        {
            var main = system.main;
            StrongBox<ParticleSystem.MinMaxCurve> ownLifetime;
            if (!OwnLifetimes.TryGetValue(system, out ownLifetime))
            {
                OwnLifetimes.Add(system, new StrongBox<ParticleSystem.MinMaxCurve>(main.startLifetime));
            }
            main.startLifetime = Mathf.Min(main.startLifetime.constantMax, lifetime);
            system.Stop();
        }
    }
}
