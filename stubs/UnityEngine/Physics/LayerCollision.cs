// Stand-in for the engine's layer collision matrix, written from this project's callers: nothing in this
// project changes the matrix, so every pair of layers collides.
namespace UnityEngine
{
    public static partial class Physics
    {
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => false;
    }
}
