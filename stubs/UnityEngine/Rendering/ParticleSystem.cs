// Stand-in for the engine's ParticleSystem, written from this project's callers: no particles are simulated;
// the play state (with the child systems) and the module values set are kept. Each module is one object per
// system, so a module read into a local and changed changes its system, as the engine's do.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Play and Stop set isPlaying on this system or, with children, on every ParticleSystem that
    /// GetComponentsInChildren returns; the modules only hold the values set on them.
    /// </summary>
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public MainModule main { get; private set; } = new MainModule();
        public EmissionModule emission { get; private set; } = new EmissionModule();
        public CollisionModule collision { get; private set; } = new CollisionModule();
        public TextureSheetAnimationModule textureSheetAnimation { get; private set; } = new TextureSheetAnimationModule();

        public void Play() => Play(true);
        public void Play(bool withChildren) => SetPlaying(true, withChildren);
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => SetPlaying(false, withChildren);

        private void SetPlaying(bool playing, bool withChildren)
        {
            foreach (ParticleSystem system in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
                system.isPlaying = playing;
        }

        /// <summary>
        /// Both Emit overloads do nothing in this stub, unlike Unity, which emits count particles
        /// at once.
        /// </summary>
        public void Emit(int count) { }
        public void Emit(EmitParams emitParams, int count) { }

        public struct EmitParams
        {
            public float startLifetime { get; set; }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) : this(constant, null) { }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                constantMax = multiplier;
                this.curve = curve;
            }

            public float constantMax { get; set; }
            public AnimationCurve curve { get; set; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public class MainModule
        {
            public float duration { get; set; } = 5f;
            public MinMaxCurve startLifetime { get; set; } = 5f;
            public bool loop { get; set; } = true;
        }

        [Serializable]
        public class EmissionModule
        {
            public MinMaxCurve rateOverTime { get; set; } = 10f;
            public MinMaxCurve rateOverDistance { get; set; }
        }

        [Serializable]
        public class CollisionModule
        {
            private Transform[] _planes = new Transform[6];

            public void SetPlane(int index, Transform transform) => _planes[index] = transform;
        }

        [Serializable]
        public class TextureSheetAnimationModule
        {
            public MinMaxCurve frameOverTime { get; set; }
        }
    }
}
