// Stand-in for the engine's MonoBehaviour, written from this project's callers: messages found by
// reflection (Awake, OnEnable, Start, Update, ...), coroutines and Invoke, all driven by PlayerLoop.RunFrame.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal bool Awoken;
        internal bool Started;
        private bool _enableCalled;
        internal readonly List<Coroutine> Routines = new List<Coroutine>();

        internal override void OnActivated()
        {
            if (!Awoken)
            {
                Awoken = true;
                PlayerLoop.Behaviours.Add(this);
                Messages.Call(this, "Awake");
            }
            if (enabled) OnEnabledChanged(true);
        }

        internal override void OnDeactivated()
        {
            OnEnabledChanged(false);
            StopAllCoroutines();
        }

        internal override void OnEnabledChanged(bool enable)
        {
            if (enable == _enableCalled || IsDestroyed || enable && !gameObject.activeInHierarchy) return;
            _enableCalled = enable;
            Messages.Call(this, enable ? "OnEnable" : "OnDisable");
        }

        internal override void OnDestroyed()
        {
            StopAllCoroutines();
            CancelInvoke();
            PlayerLoop.Behaviours.Remove(this);
            if (Awoken) Messages.Call(this, "OnDestroy");
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (this == null)
            {
                Debug.LogError($"Coroutine couldn't be started because the behaviour '{GetType().Name}' has been destroyed!");
                return null;
            }
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            Routines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        /// <summary>Starts the named coroutine method of this script, passing it <paramref name="value"/>.</summary>
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var routine = (IEnumerator)method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value });
            Coroutine coroutine = StartCoroutine(routine);
            if (coroutine != null) coroutine.MethodName = methodName;
            return coroutine;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in Routines.Where(c => c.MethodName == methodName).ToArray()) StopCoroutine(c);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Done = true;
            Routines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine) => StopCoroutine(Routines.FirstOrDefault(c => c.Root == routine));

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Routines) c.Done = true;
            Routines.Clear();
        }

        public void Invoke(string methodName, float time) => PlayerLoop.Invokes.Add(new PlayerLoop.Invocation(this, methodName, time, -1f));

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            PlayerLoop.Invokes.Add(new PlayerLoop.Invocation(this, methodName, time, repeatRate));
        }

        public void CancelInvoke() => PlayerLoop.Invokes.RemoveAll(i => i.Target == this);

        public void CancelInvoke(string methodName) => PlayerLoop.Invokes.RemoveAll(i => i.Target == this && i.Method == methodName);
    }
}
