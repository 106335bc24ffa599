// Stand-in for the engine's ScriptableObject, written from this project's callers: a data object that
// gets Awake and OnEnable when it is made.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var created = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Call(created, "Awake");
            Messages.Call(created, "OnEnable");
            return created;
        }
    }
}
