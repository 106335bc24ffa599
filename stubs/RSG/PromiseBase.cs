// Stand-in for the RSG promise library (C-Sharp-Promise), written from this project's callers:
// the settling shared by both promise kinds.
using System;
using System.Collections.Generic;

namespace RSG
{
    public enum PromiseState
    {
        Pending,
        Rejected,
        Resolved
    }

    /// <summary>
    /// Settles once, then runs the continuations waiting on it in the order they were added.
    /// </summary>
    public abstract class PromiseBase
    {
        private List<Action> _continuations = new List<Action>();

        public PromiseState CurState { get; private set; }

        internal Exception RejectionException { get; private set; }

        internal void Settle(PromiseState state, Exception exception)
        {
            if (CurState != PromiseState.Pending)
            {
                throw new InvalidOperationException("Attempt to settle a promise that is already " + CurState);
            }
            CurState = state;
            RejectionException = exception;
            List<Action> continuations = _continuations;
            _continuations = null;
            foreach (Action continuation in continuations)
            {
                continuation();
            }
        }

        internal void WhenSettled(Action continuation)
        {
            if (CurState == PromiseState.Pending)
            {
                _continuations.Add(continuation);
            }
            else
            {
                continuation();
            }
        }

        /// <summary>
        /// Once settled: a rejection passes on to next; a resolution runs the handler (see <see cref="Run"/>).
        /// </summary>
        internal void Chain(PromiseBase next, Action handler)
        {
            WhenSettled(() =>
            {
                if (CurState == PromiseState.Rejected)
                {
                    next.Settle(PromiseState.Rejected, RejectionException);
                    return;
                }
                Run(next, handler);
            });
        }

        /// <summary>
        /// Runs a handler of a chain: an exception it throws rejects the chain's next promise.
        /// </summary>
        internal static void Run(PromiseBase next, Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception exception)
            {
                if (next.CurState == PromiseState.Pending)
                {
                    next.Settle(PromiseState.Rejected, exception);
                }
            }
        }
    }
}
