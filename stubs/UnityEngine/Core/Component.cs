// Stand-in for the engine's Component and Behaviour, written from this project's callers: the owning
// game object, component lookup forwarded to it, and the enabled switch.
namespace UnityEngine
{
    public partial class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject?.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        /// <summary>Called when this component's game object becomes active in the hierarchy (or the component is added to an active one).</summary>
        internal virtual void OnActivated() { }

        /// <summary>Called when this component's game object stops being active in the hierarchy.</summary>
        internal virtual void OnDeactivated() { }

        private bool _tornDown;

        internal override void DestroyNow()
        {
            if (IsDestroyed) return;
            TearDown();
            Detach();
        }

        /// <summary>Its OnDisable and OnDestroy, once; its siblings still find it until it is detached.</summary>
        internal void TearDown()
        {
            if (_tornDown) return;
            _tornDown = true;
            if (gameObject.activeInHierarchy) OnDeactivated();
            OnDestroyed();
        }

        internal void Detach()
        {
            gameObject.Components.Remove(this);
            base.DestroyNow();
        }

        internal virtual void OnDestroyed() { }
    }

    public partial class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                bool wasActive = isActiveAndEnabled;
                _enabled = value;
                if (gameObject == null || !gameObject.activeInHierarchy || Cloner.Building) return;
                if (value) OnEnabledChanged(true);
                else if (wasActive) OnEnabledChanged(false);
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy && !IsDestroyed;

        internal virtual void OnEnabledChanged(bool enabled) { }
    }
}
