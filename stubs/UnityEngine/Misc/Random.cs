// Stand-in for the engine's Random, written from this project's callers: one seeded generator
// (InitState sets the seed) with the engine's ranges: ints exclude max, floats include it.
namespace UnityEngine
{
    /// <summary>
    /// Starts from seed zero, unlike Unity, which seeds randomly; value never reaches 1 and float
    /// Range never returns max, whereas Unity's include them.
    /// </summary>
    public static class Random
    {
        private static System.Random _generator = new System.Random(0);

        public static void InitState(int seed) => _generator = new System.Random(seed);

        public static float value => (float)_generator.NextDouble();

        public static float Range(float min, float max) => min + (max - min) * value;

        public static int Range(int min, int max) => max <= min ? min : _generator.Next(min, max);

        public static Vector3 onUnitSphere
        {
            get
            {
                Vector3 v;
                do v = insideUnitSphere;
                while (v.sqrMagnitude < 1E-06f);
                return v.normalized;
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                while (v.sqrMagnitude > 1f);
                return v;
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                Vector2 v;
                do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                while (v.sqrMagnitude > 1f);
                return v;
            }
        }
    }
}
