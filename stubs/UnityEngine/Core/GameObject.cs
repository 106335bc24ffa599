// Stand-in for the engine's GameObject, written from this project's callers: components, activation,
// layers, scene membership, prefabs (see Resources.Register) and the static finder.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;
        internal int SceneHandle;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            SceneHandle = SceneManager.TargetHandle;
            Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            AttachNew(transformType);
            foreach (Type t in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(t);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null ? !IsAsset : transform.parent.gameObject.activeInHierarchy);
        public Scene scene => new Scene(transform.root.gameObject.SceneHandle);

        /// <summary>A prefab: a tree kept outside every scene that only serves as the original of Instantiate.</summary>
        internal bool IsAsset { get; private set; }

        /// <summary>Turns this root into a prefab: it leaves its scene and, while a prefab, gets no messages and is found by no search.</summary>
        internal void MakeAsset()
        {
            bool wasActive = activeInHierarchy;
            IsAsset = true;
            SceneHandle = 0;
            if (wasActive) PropagateActive(false);
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool before = activeInHierarchy;
            _activeSelf = value;
            if (before != activeInHierarchy && !Cloner.Building) PropagateActive(activeInHierarchy);
        }

        /// <summary>Runs the enable or disable messages down this tree after its active-in-hierarchy state changed.</summary>
        internal void PropagateActive(bool active)
        {
            foreach (Component c in Components.ToArray())
            {
                if (active) c.OnActivated();
                else c.OnDeactivated();
            }
            foreach (Transform child in transform.Children.ToArray())
                if (child.gameObject._activeSelf) child.gameObject.PropagateActive(active);
        }

        internal Component AttachNew(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Cloner.FillDefaults(c);
            c.gameObject = this;
            if (c is Transform t)
            {
                if (transform != null)
                {
                    t.CopyFrom(transform);
                    Components.Remove(transform);
                    transform.IsDestroyed = true;
                    Live.Remove(transform);
                }
                transform = t;
                Components.Insert(0, t);
            }
            else Components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            // Attached before its requirements, so two components that require each other add once each.
            Component c = AttachNew(componentType);
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (activeInHierarchy && !Cloner.Building) c.OnActivated();
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => Components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.IsDestroyed);
        public Component GetComponent(string type) => Components.FirstOrDefault(c => (c.GetType().Name == type || c.GetType().FullName == type) && !c.IsDestroyed);

        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();

        public Component[] GetComponents(Type type) => Components.Where(c => type.IsInstanceOfType(c) && !c.IsDestroyed).ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            CollectInChildren(type, includeInactive, found);
            return found.ToArray();
        }

        private void CollectInChildren(Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(GetComponents(type));
            foreach (Transform child in transform.Children) child.gameObject.CollectInChildren(type, includeInactive, found);
        }

        /// <summary>The first component of type T on this object or the nearest parent that has one, among active objects.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.activeInHierarchy ? t.gameObject.GetComponent<T>() : default;
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>Calls the method named <paramref name="methodName"/> on every script of this object that has one.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            bool received = false;
            foreach (MonoBehaviour b in Components.OfType<MonoBehaviour>().ToArray())
                if (!b.IsDestroyed) received |= Messages.Send(b, methodName, value);
            if (!received) Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        internal override void DestroyNow()
        {
            if (IsDestroyed) return;
            if (activeInHierarchy) PropagateActive(false);
            foreach (Transform child in transform.Children.ToArray()) child.gameObject.DestroyNow();
            // As in the engine, every component gets its OnDestroy while its siblings can still be found; then all go.
            Component[] components = Components.ToArray();
            foreach (Component c in components) if (!c.IsDestroyed) c.TearDown();
            foreach (Component c in components) if (!c.IsDestroyed) c.Detach();
            transform.DetachFromParent();
            base.DestroyNow();
        }

        internal static IEnumerable<GameObject> All() => Live.OfType<GameObject>().Where(g => !g.IsDestroyed).ToArray();
        internal static IEnumerable<GameObject> Roots() => All().Where(g => g.transform.parent == null);
    }
}
