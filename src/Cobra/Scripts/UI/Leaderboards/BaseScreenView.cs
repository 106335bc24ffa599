/*
 * Base for screen views that links Unity lifecycle messages to overridable hooks and public
 * events. Each message first runs its hook, then raises the matching event. Awake is not virtual,
 * so subclasses add startup work through InitializeView.
 */
using System;

namespace Cobra.Scripts.UI.Leaderboards
{
    public abstract class BaseScreenView : UnityEngine.MonoBehaviour
    {
        public event Action Awoke;
        public event Action Started;
        public event Action Enabled;
        public event Action Disabled;
        public event Action Destroyed;

        protected abstract BaseScreenController InitializeController();

        protected void Awake()
        {
            // The controller is created before InitializeView runs; the returned controller is not
            // stored here.
            InitializeController();
            InitializeView();
            Awoke.SafeInvoke();
        }

        protected virtual void Start()
        {
            StartView();
            Started.SafeInvoke();
        }

        protected virtual void OnEnable()
        {
            EnableView();
            Enabled.SafeInvoke();
        }

        protected virtual void OnDisable()
        {
            DisableView();
            Disabled.SafeInvoke();
        }

        protected virtual void OnDestroy()
        {
            ViewDestroyed();
            Destroyed.SafeInvoke();
        }

        protected virtual void InitializeView()
        {}

        protected virtual void StartView()
        {}

        protected virtual void EnableView()
        {}

        protected virtual void DisableView()
        {}

        protected virtual void ViewDestroyed()
        {}
    }
}
