// Stand-in for the engine's coroutine and yield-instruction types, written from this project's callers.
// A coroutine is a stack of enumerators: a yielded enumerator runs nested, its parent resumes when it ends.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private readonly MonoBehaviour _owner;
        private object _wait;
        private int _waitFrame;
        private int _waitFixedStep;
        private float _resumeAt;
        internal readonly IEnumerator Root;
        internal string MethodName;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            Root = routine;
            _stack.Push(routine);
        }

        /// <summary>Runs the enumerators until one yields something to wait for, or all have ended.</summary>
        internal void Step()
        {
            while (!Done && _stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                if (!more)
                {
                    _stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _wait = current;
                _waitFrame = Time.frameCount;
                _waitFixedStep = PlayerLoop.FixedStep;
                if (current is WaitForSeconds w) _resumeAt = Time.time + w.Seconds;
                return;
            }
            Done = true;
            _owner.Routines.Remove(this);
        }

        /// <summary>Whether the thing this coroutine waits for has happened by the given phase of the frame.</summary>
        internal bool Ready(PlayerLoop.Phase phase)
        {
            switch (_wait)
            {
                case WaitForEndOfFrame _: return phase == PlayerLoop.Phase.EndOfFrame;
                case WaitForFixedUpdate _: return phase == PlayerLoop.Phase.Fixed && PlayerLoop.FixedStep > _waitFixedStep;
            }
            if (phase != PlayerLoop.Phase.Update || Time.frameCount <= _waitFrame) return false;
            switch (_wait)
            {
                case WaitForSeconds _: return Time.time >= _resumeAt;
                case Coroutine c: return c.Done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }
}
