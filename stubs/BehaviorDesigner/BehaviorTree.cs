// Stand-in for Behavior Designer's BehaviorTree component, written from this project's callers:
// it ticks its tasks once per frame, shares variables by name, and can be disabled, paused,
// resumed and destroyed. A tree set on a prefab is kept as its source; each instance runs its own copy of it.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public class BehaviorTree : MonoBehaviour
    {
        private readonly Dictionary<string, SharedVariable> _variables = new Dictionary<string, SharedVariable>();
        private readonly HashSet<Task> _running = new HashSet<Task>();
        private bool _awoken;
        private bool _enabled;
        private bool _paused;
        private Task _rootTask;

        [SerializeField]
        private ExternalBehavior _source;

        [SerializeField]
        private bool _startWhenEnabled = true;

        /// <summary>
        /// Whether the tree starts by itself; when not, it waits for <see cref="EnableBehavior"/>.
        /// </summary>
        public bool StartWhenEnabled
        {
            get { return _startWhenEnabled; }
            set { _startWhenEnabled = value; }
        }

        /// <summary>
        /// The task run from the top on each frame; a finished run starts again on the next frame. An
        /// instantiated tree gets a copy of its original's tasks.
        /// </summary>
        public Task RootTask
        {
            get
            {
                if (_rootTask == null && _source != null)
                {
                    _rootTask = Copy(_source.RootTask, new Dictionary<object, object>()) as Task;
                }
                return _rootTask;
            }
            set
            {
                _rootTask = value;
                _source = ScriptableObject.CreateInstance<ExternalBehavior>();
                _source.RootTask = value;
            }
        }

        /// <summary>The tree's variable of that name (its tasks' variables are the tree's before it starts).</summary>
        public SharedVariable GetVariable(string name)
        {
            foreach (Task task in _awoken ? new Task[0] : Tasks(RootTask))
            {
                BindVariables(task);
            }
            SharedVariable variable;
            _variables.TryGetValue(name, out variable);
            return variable;
        }

        /// <summary>
        /// Starts the tree (the first time, its tasks are bound and awoken) or resumes a paused one.
        /// </summary>
        public void EnableBehavior()
        {
            if (_paused)
            {
                _paused = false;
                foreach (Task task in Tasks(RootTask))
                {
                    task.OnPause(false);
                }
                return;
            }
            if (!_awoken)
            {
                _awoken = true;
                foreach (Task task in Tasks(RootTask))
                {
                    task.Bind(gameObject);
                    BindVariables(task);
                    task.OnAwake();
                }
            }
            _enabled = true;
        }

        /// <summary>
        /// Pauses the tree, or stops it and ends its running tasks.
        /// </summary>
        public void DisableBehavior(bool pause)
        {
            if (!_enabled || _paused)
            {
                return;
            }
            if (pause)
            {
                _paused = true;
                foreach (Task task in Tasks(RootTask))
                {
                    task.OnPause(true);
                }
                return;
            }
            _enabled = false;
            foreach (Task task in Tasks(RootTask).Where(_running.Contains).Reverse())
            {
                task.OnEnd();
            }
            _running.Clear();
        }

        private void Start()
        {
            if (_startWhenEnabled)
            {
                EnableBehavior();
            }
        }

        private void Update()
        {
            if (_enabled && !_paused && RootTask != null)
            {
                Tick(RootTask);
            }
        }

        private void OnDestroy()
        {
            DisableBehavior(false);
        }

        /// <summary>
        /// Starts the task if it is not running, updates it, and ends it once it stops running (with
        /// its children still running). A decorator's child runs only while it is already running or
        /// the decorator allows it; a composite runs its children its own way.
        /// </summary>
        private TaskStatus Tick(Task task)
        {
            if (_running.Add(task))
            {
                task.OnStart();
            }
            TaskStatus status;
            var decorator = task as Decorator;
            var composite = task as Composite;
            if (composite != null)
            {
                status = composite.Run(Tick);
            }
            else if (decorator == null)
            {
                status = task.OnUpdate();
            }
            else
            {
                status = decorator.Decorate(_running.Contains(decorator.Child) || decorator.CanExecute() ? Tick(decorator.Child) : TaskStatus.Failure);
            }
            if (status != TaskStatus.Running)
            {
                foreach (Task ended in Tasks(task).Where(_running.Contains).Reverse())
                {
                    _running.Remove(ended);
                    ended.OnEnd();
                }
            }
            return status;
        }

        /// <summary>
        /// The task and all tasks below it, parents first.
        /// </summary>
        private static IEnumerable<Task> Tasks(Task task)
        {
            if (task == null)
            {
                yield break;
            }
            yield return task;
            IEnumerable<Task> children = (task as Composite)?.Children ?? new List<Task> { (task as Decorator)?.Child };
            foreach (Task child in children.SelectMany(Tasks))
            {
                yield return child;
            }
        }

        /// <summary>
        /// A copy of a task (with its children) or a shared variable, as the tree's editor would build it
        /// again: new tasks with their public and serialized fields copied; a variable two tasks share
        /// stays shared in the copy.
        /// </summary>
        private static object Copy(object value, Dictionary<object, object> copies)
        {
            if (!(value is Task) && !(value is SharedVariable))
            {
                return value;
            }
            object copy;
            if (copies.TryGetValue(value, out copy))
            {
                return copy;
            }
            copy = System.Activator.CreateInstance(value.GetType(), true);
            copies[value] = copy;
            var variable = value as SharedVariable;
            if (variable != null)
            {
                ((SharedVariable)copy).Name = variable.Name;
                ((SharedVariable)copy).SetValue(variable.GetValue());
                return copy;
            }
            for (System.Type type = value.GetType(); type != typeof(Task); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsInitOnly && (field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
                    {
                        field.SetValue(copy, Copy(field.GetValue(value), copies));
                    }
                }
            }
            var decorator = value as Decorator;
            if (decorator != null)
            {
                ((Decorator)copy).Child = (Task)Copy(decorator.Child, copies);
            }
            var composite = value as Composite;
            if (composite != null)
            {
                ((Composite)copy).Children = composite.Children.Select(child => (Task)Copy(child, copies)).ToList();
            }
            return copy;
        }

        /// <summary>
        /// A task's variable left unset gets one of its own; a named one becomes the tree's variable of that
        /// name (the first task that names it registers it).
        /// </summary>
        private void BindVariables(Task task)
        {
            for (System.Type type = task.GetType(); type != typeof(Task); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(SharedVariable).IsAssignableFrom(field.FieldType) || field.FieldType.IsAbstract)
                    {
                        continue;
                    }
                    var variable = field.GetValue(task) as SharedVariable;
                    if (variable == null)
                    {
                        field.SetValue(task, System.Activator.CreateInstance(field.FieldType, true));
                        continue;
                    }
                    SharedVariable shared;
                    if (variable.Name == null)
                    {
                        continue;
                    }
                    if (!_variables.TryGetValue(variable.Name, out shared))
                    {
                        _variables[variable.Name] = variable;
                    }
                    else if (field.FieldType.IsInstanceOfType(shared))
                    {
                        field.SetValue(task, shared);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A tree's tasks as authored, kept outside the instances that run copies of them.
    /// </summary>
    public class ExternalBehavior : ScriptableObject
    {
        internal Task RootTask { get; set; }
    }
}
