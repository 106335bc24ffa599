// Stand-in for Behavior Designer's task classes, written from this project's callers: the task
// bases the game's actions, conditionals and decorator derive from, the composites and repeater a tree is built
// of, and the attributes they carry.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    public enum TaskStatus
    {
        Failure = 1,
        Success,
        Running
    }

    /// <summary>
    /// A node of a <see cref="BehaviorTree"/>: awoken once, then started, updated until it stops
    /// running, and ended.
    /// </summary>
    public abstract class Task
    {
        protected GameObject gameObject;
        protected Transform transform;

        internal void Bind(GameObject owner)
        {
            gameObject = owner;
            transform = owner.transform;
        }

        public virtual void OnAwake()
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }

        public virtual void OnEnd()
        {
        }

        public virtual void OnPause(bool paused)
        {
        }

        public virtual void OnDrawGizmos()
        {
        }

        protected T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        protected T[] FindObjectsOfType<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectsOfType<T>();
        }
    }

    public abstract class Action : Task
    {
    }

    public abstract class Conditional : Task
    {
    }

    /// <summary>
    /// Runs its child while <see cref="CanExecute"/> allows it, and fails otherwise; the child's result passes
    /// through <see cref="Decorate"/>.
    /// </summary>
    public abstract class Decorator : Task
    {
        public Task Child { get; set; }

        public virtual bool CanExecute()
        {
            return true;
        }

        public virtual TaskStatus Decorate(TaskStatus status)
        {
            return status;
        }
    }

    /// <summary>
    /// Runs its child again each time it ends, for ever.
    /// </summary>
    public class Repeater : Decorator
    {
        public override TaskStatus Decorate(TaskStatus status)
        {
            return TaskStatus.Running;
        }
    }

    /// <summary>
    /// A task with children, which it runs through the tree's tick it is given.
    /// </summary>
    public abstract class Composite : Task
    {
        public List<Task> Children { get; set; } = new List<Task>();

        internal abstract TaskStatus Run(Func<Task, TaskStatus> tick);
    }

    /// <summary>
    /// Runs its children in order until one fails (and fails) or all succeed (and succeeds).
    /// </summary>
    public class Sequence : Composite
    {
        private int _index;

        public override void OnStart()
        {
            _index = 0;
        }

        internal override TaskStatus Run(Func<Task, TaskStatus> tick)
        {
            for (; _index < Children.Count; _index++)
            {
                TaskStatus status = tick(Children[_index]);
                if (status != TaskStatus.Success)
                {
                    return status;
                }
            }
            return TaskStatus.Success;
        }
    }

    /// <summary>
    /// Runs its children in order until one succeeds (and succeeds) or all fail (and fails).
    /// </summary>
    public class Selector : Composite
    {
        private int _index;

        public override void OnStart()
        {
            _index = 0;
        }

        internal override TaskStatus Run(Func<Task, TaskStatus> tick)
        {
            for (; _index < Children.Count; _index++)
            {
                TaskStatus status = tick(Children[_index]);
                if (status != TaskStatus.Failure)
                {
                    return status;
                }
            }
            return TaskStatus.Failure;
        }
    }

    /// <summary>
    /// Runs all its children on each tick: fails as soon as one fails, succeeds once all have succeeded.
    /// </summary>
    public class Parallel : Composite
    {
        private readonly HashSet<Task> _succeeded = new HashSet<Task>();

        public override void OnStart()
        {
            _succeeded.Clear();
        }

        internal override TaskStatus Run(Func<Task, TaskStatus> tick)
        {
            foreach (Task child in Children)
            {
                if (_succeeded.Contains(child))
                {
                    continue;
                }
                TaskStatus status = tick(child);
                if (status == TaskStatus.Failure)
                {
                    return status;
                }
                if (status == TaskStatus.Success)
                {
                    _succeeded.Add(child);
                }
            }
            return _succeeded.Count == Children.Count ? TaskStatus.Success : TaskStatus.Running;
        }
    }

    public class TaskDescriptionAttribute : Attribute
    {
        public TaskDescriptionAttribute(string description)
        {
        }
    }

    public class TaskIconAttribute : Attribute
    {
        public TaskIconAttribute(string iconPath)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }
}
