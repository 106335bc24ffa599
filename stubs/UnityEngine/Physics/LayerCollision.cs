// Stand-in for the engine's layer collision matrix, written from this project's callers: which pairs
// of the 32 layers ignore each other (every pair collides until told otherwise).
namespace UnityEngine
{
    public static partial class Physics
    {
        private static readonly int[] IgnoredLayers = new int[32];

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            SetIgnored(layer1, layer2, ignore);
            SetIgnored(layer2, layer1, ignore);
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return (IgnoredLayers[layer1] & (1 << layer2)) != 0;
        }

        private static void SetIgnored(int layer, int other, bool ignore)
        {
            IgnoredLayers[layer] = ignore ? IgnoredLayers[layer] | (1 << other) : IgnoredLayers[layer] & ~(1 << other);
        }
    }
}
