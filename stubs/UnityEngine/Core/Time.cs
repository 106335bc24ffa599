// Stand-in for the engine's Time, written from this project's callers. It moves only with
// PlayerLoop.RunFrame; inside FixedUpdate, deltaTime is the fixed step, as in the engine.
namespace UnityEngine
{
    public static class Time
    {
        private static float _frameDeltaTime;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime => deltaTime;
        public static float fixedTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float seconds)
        {
            frameCount++;
            unscaledDeltaTime = seconds;
            realtimeSinceStartup += seconds;
            deltaTime = _frameDeltaTime = seconds * timeScale;
            time += deltaTime;
        }

        internal static void BeginFixedStep()
        {
            fixedTime += fixedDeltaTime;
            deltaTime = fixedDeltaTime;
        }

        internal static void EndFixedStep() => deltaTime = _frameDeltaTime;
    }
}
