// Stand-in for the engine's ScriptableObject, written from this project's callers: the base of the
// animator's state machine behaviours, a data object that is not a component.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
