// Stand-in for Behavior Designer's task classes, written from this project's callers: the task
// bases the game's actions, conditionals and decorator derive from, and the attributes they carry.
using System;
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
    /// Runs its child while <see cref="CanExecute"/> allows it, and fails otherwise.
    /// </summary>
    public abstract class Decorator : Task
    {
        public Task Child { get; set; }

        public virtual bool CanExecute()
        {
            return true;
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
