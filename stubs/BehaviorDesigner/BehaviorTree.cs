// Stand-in for Behavior Designer's BehaviorTree component, written from this project's callers:
// it ticks its tasks once per frame, shares variables by name, and can be disabled, paused,
// resumed and destroyed.
using System.Collections.Generic;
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

        /// <summary>
        /// The task run from the top on each frame; a finished run starts again on the next frame.
        /// </summary>
        public Task RootTask { get; set; }

        public SharedVariable GetVariable(string name)
        {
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
            foreach (Task task in new List<Task>(_running))
            {
                task.OnEnd();
            }
            _running.Clear();
        }

        private void Start()
        {
            EnableBehavior();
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
        /// Starts the task if it is not running, updates it, and ends it once it stops running. A
        /// decorator's child runs only while it is already running or the decorator allows it.
        /// </summary>
        private TaskStatus Tick(Task task)
        {
            if (_running.Add(task))
            {
                task.OnStart();
            }
            TaskStatus status;
            var decorator = task as Decorator;
            if (decorator == null)
            {
                status = task.OnUpdate();
            }
            else
            {
                status = _running.Contains(decorator.Child) || decorator.CanExecute() ? Tick(decorator.Child) : TaskStatus.Failure;
            }
            if (status != TaskStatus.Running)
            {
                _running.Remove(task);
                task.OnEnd();
            }
            return status;
        }

        private static IEnumerable<Task> Tasks(Task task)
        {
            for (; task != null; task = (task as Decorator)?.Child)
            {
                yield return task;
            }
        }

        private void BindVariables(Task task)
        {
            for (System.Type type = task.GetType(); type != typeof(Task); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var variable = field.GetValue(task) as SharedVariable;
                    SharedVariable shared;
                    if (variable != null && variable.Name != null && _variables.TryGetValue(variable.Name, out shared) && field.FieldType.IsInstanceOfType(shared))
                    {
                        field.SetValue(task, shared);
                    }
                }
            }
        }
    }
}
