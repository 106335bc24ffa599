// Stand-in for the engine's base object (UnityEngine.Object), written from this project's callers:
// lifetime (== null once a Destroy has been applied at the end of the frame), Instantiate, Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Object
    {
        private static int _nextId = 1;
        internal static readonly List<Object> Live = new List<Object>();
        private readonly int _id = _nextId++;
        internal bool IsDestroyed;

        private string _name;
        public virtual string name { get => _name; set => _name = value; }
        public HideFlags hideFlags { get; set; }

        public Object()
        {
            Live.Add(this);
        }

        public override int GetHashCode() => _id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsDestroyed;
        public override string ToString() => IsDestroyed ? "null" : $"{name} ({GetType().FullName})";

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.IsDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            PlayerLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            // allowDestroyingAssets is ignored in this stub, so assets are destroyed like any
            // other object, unlike Unity, which refuses to destroy an asset unless that argument
            // is true.
            if (!IsNull(obj)) obj.DestroyNow();
        }

        /// <summary>Ends this object's life: components run OnDisable/OnDestroy, game objects take their tree along.</summary>
        internal virtual void DestroyNow()
        {
            IsDestroyed = true;
            Live.Remove(this);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.SceneHandle = SceneManagement.SceneManager.DontDestroyOnLoadHandle;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

        public static Object[] FindObjectsOfType(Type type)
        {
            return Live.Where(o => !o.IsDestroyed && type.IsInstanceOfType(o) && IsActiveForFind(o)).ToArray();
        }

        private static bool IsActiveForFind(Object o)
        {
            switch (o)
            {
                case GameObject go: return go.activeInHierarchy;
                case Behaviour b: return b.isActiveAndEnabled;
                case Component c: return c.gameObject.activeInHierarchy;
                default: return true;
            }
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, position, rotation);
        }

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
    }

    [Flags]
    public enum HideFlags
    {
        /// <summary>
        /// Unity's HideFlags also has None, DontSave and further members, but this stub defines
        /// only these three values.
        /// </summary>
        HideInHierarchy = 1,
        HideInInspector = 2,
        NotEditable = 8
    }
}
