// Stand-in for the engine's physics queries, written from this project's callers.
namespace UnityEngine
{
    public static class Physics
    {
        /// <summary>One fixed step of the physics world, run by PlayerLoop.RunFrame.</summary>
        internal static void Step(float deltaTime) { }
    }
}
