// Stand-in for the engine's ScriptableObject, written from this project's callers: the base of the
// animator's state machine behaviours and of data objects; one gets serialized defaults (see Cloner.FillDefaults),
// then Awake and OnEnable, when it is made.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var created = (T)Activator.CreateInstance(typeof(T), true);
            Cloner.FillDefaults(created);
            Messages.Call(created, "Awake");
            Messages.Call(created, "OnEnable");
            return created;
        }
    }
}
