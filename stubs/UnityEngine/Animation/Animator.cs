// Stand-in for the engine's Animator, written from this project's callers: no animation is played; the
// parameters set are kept and read back until Rebind. With a controller (RuntimeAnimatorController) it runs
// the controller's states once per frame, after Update (PlayerLoop.RunFrame): the entry state is entered
// first, a set trigger (or the time spent in the state) moves it along a transition (a trigger is consumed);
// the states' behaviours get OnStateEnter, OnStateUpdate each frame and OnStateExit, and the state's
// animation events are sent to this game object at their time after the state was entered.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        internal static readonly List<Animator> Running = new List<Animator>();

        private readonly Dictionary<int, object> _parameters = new Dictionary<int, object>();
        private RuntimeAnimatorController _controller;

        // This animator's own run of the controller (not copied by Instantiate: a clone makes its own).
        private readonly Dictionary<string, StateMachineBehaviour[]> _behaviours = new Dictionary<string, StateMachineBehaviour[]>();
        [System.NonSerialized] private RuntimeAnimatorController _boundController;
        [System.NonSerialized] private string _state;
        [System.NonSerialized] private float _stateTime;
        private readonly List<RuntimeAnimatorController.Event> _eventsDue = new List<RuntimeAnimatorController.Event>();

        public float speed { get; set; } = 1f;
        public AnimatorCullingMode cullingMode { get; set; }
        public bool isInitialized => isActiveAndEnabled;

        /// <summary>The controller this animator runs; setting it starts over from its entry state.</summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => _controller;
            set
            {
                _controller = value;
                _boundController = null;
            }
        }

        /// <summary>A stable number for a parameter name (FNV-1a), the same for the same name.</summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => _parameters[id] = true;
        public void ResetTrigger(int id) => _parameters[id] = false;
        public bool GetBool(int id) => _parameters.TryGetValue(id, out object v) && (bool)v;
        public void SetBool(int id, bool value) => _parameters[id] = value;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => _parameters[id] = value;
        public void SetInteger(string name, int value) => _parameters[StringToHash(name)] = value;

        /// <summary>Back to the start: every parameter returns to its default and the controller to its entry state.</summary>
        public void Rebind()
        {
            _parameters.Clear();
            _state = null;
        }

        /// <summary>The first behaviour of type T in this animator's controller, or null.</summary>
        public T GetBehaviour<T>() where T : StateMachineBehaviour => GetBehaviours<T>().FirstOrDefault();

        /// <summary>Every behaviour of type T in this animator's controller (this animator's own instances).</summary>
        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            Bind();
            return _behaviours.Values.SelectMany(b => b).OfType<T>().ToArray();
        }

        internal override void OnActivated()
        {
            if (!Running.Contains(this)) Running.Add(this);
        }

        internal override void OnDestroyed() => Running.Remove(this);

        /// <summary>Makes this animator's own behaviour instances when its controller changed.</summary>
        private void Bind()
        {
            if (ReferenceEquals(_boundController, _controller)) return;
            _boundController = _controller;
            _behaviours.Clear();
            _state = null;
            if (_controller == null) return;
            foreach (RuntimeAnimatorController.State s in _controller.States)
                _behaviours[s.Name] = s.Behaviours.Select(b => Instantiate(b)).ToArray();
        }

        /// <summary>One frame of the controller: enter the entry state if not in one, take at most one transition,
        /// send the animation events now due, update the state's behaviours (not in the frame it was entered).
        /// A behaviour that rebinds the animator ends the frame: the entry state comes again the next one.</summary>
        internal void Step(float deltaTime)
        {
            Bind();
            if (_controller == null || _controller.States.Count == 0) return;
            bool entered = _state == null;
            if (entered) Enter(_controller.States[0].Name);
            else _stateTime += deltaTime * speed;
            string state = _state;
            if (state == null) return;
            RuntimeAnimatorController.Transition taken = _controller.Transitions.FirstOrDefault(t => t.From == null && IsDue(t))
                ?? _controller.Transitions.FirstOrDefault(t => t.From == state && IsDue(t));
            if (taken != null)
            {
                if (taken.Trigger.HasValue) _parameters[taken.Trigger.Value] = false;
                foreach (StateMachineBehaviour b in _behaviours[state]) Call(() => b.OnStateExit(this, default(AnimatorStateInfo), 0));
                if (_state != state) return;
                Enter(taken.To);
                entered = true;
                state = taken.To;
            }

            foreach (RuntimeAnimatorController.Event e in _eventsDue.ToArray())
                if (e.Time <= _stateTime && _state == state && _eventsDue.Remove(e)) gameObject.SendMessage(e.Function, e.Argument);
            if (entered || _state != state) return;
            foreach (StateMachineBehaviour b in _behaviours[state]) Call(() => b.OnStateUpdate(this, default(AnimatorStateInfo), 0));
        }

        private bool IsDue(RuntimeAnimatorController.Transition t)
        {
            return (!t.Trigger.HasValue || _parameters.TryGetValue(t.Trigger.Value, out object v) && (v is int n ? n != 0 : (bool)v))
                && (t.ExitTime < 0f || _stateTime >= t.ExitTime);
        }

        private void Enter(string state)
        {
            _state = state;
            _stateTime = 0f;
            _eventsDue.Clear();
            _eventsDue.AddRange(_controller.Events.Where(e => e.State == state));
            foreach (StateMachineBehaviour b in _behaviours[state]) Call(() => b.OnStateEnter(this, default(AnimatorStateInfo), 0));
        }

        /// <summary>Calls a behaviour as the engine does: an exception is logged and the animator goes on.</summary>
        private static void Call(System.Action call)
        {
            try
            {
                call();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate
    }

    public struct AnimatorStateInfo
    {
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
