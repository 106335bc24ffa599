// Stand-in for the engine's legacy Animation component, written from this project's callers: nothing is
// animated.
namespace UnityEngine
{
    public class Animation : Behaviour
    {
        public bool Play() => true;
    }
}
