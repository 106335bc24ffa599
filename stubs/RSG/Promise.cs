// Stand-in for the RSG promise library (C-Sharp-Promise), written from this project's callers:
// the promise without a value, its chaining, All, Sequence and the unhandled-rejection event.
using System;

namespace RSG
{
    public interface IPromise
    {
        IPromise Then(Action onResolved);

        IPromise Then(Func<IPromise> onResolved);

        IPromise Catch(Action<Exception> onRejected);

        /// <summary>
        /// Ends a chain: a rejection that reaches it is raised as <see cref="Promise.UnhandledException"/>.
        /// </summary>
        void Done(Action onResolved);
    }

    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public class Promise : PromiseBase, IPromise
    {
        public static event EventHandler<ExceptionEventArgs> UnhandledException;

        public Promise()
        {
        }

        public Promise(Action<Action, Action<Exception>> resolver)
        {
            Run(this, () => resolver(Resolve, Reject));
        }

        public void Resolve()
        {
            Settle(PromiseState.Resolved, null);
        }

        public void Reject(Exception exception)
        {
            Settle(PromiseState.Rejected, exception);
        }

        public IPromise Then(Action onResolved)
        {
            return Then(() =>
            {
                onResolved();
                return Resolved();
            });
        }

        /// <summary>
        /// The returned promise follows the one the handler returns.
        /// </summary>
        public IPromise Then(Func<IPromise> onResolved)
        {
            var next = new Promise();
            Chain(next, () =>
            {
                var followed = (PromiseBase)onResolved();
                followed.WhenSettled(() => next.Settle(followed.CurState, followed.RejectionException));
            });
            return next;
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var next = new Promise();
            WhenSettled(() => Run(next, () =>
            {
                if (CurState == PromiseState.Rejected)
                {
                    onRejected(RejectionException);
                }
                next.Resolve();
            }));
            return next;
        }

        public void Done(Action onResolved)
        {
            Then(onResolved).Catch(exception => PropagateUnhandledException(this, exception));
        }

        public static IPromise All(params IPromise[] promises)
        {
            var all = new Promise();
            int remaining = promises.Length;
            if (remaining == 0)
            {
                all.Resolve();
            }
            foreach (IPromise promise in promises)
            {
                promise.Then(() =>
                {
                    remaining--;
                    if (remaining == 0 && all.CurState == PromiseState.Pending)
                    {
                        all.Resolve();
                    }
                }).Catch(exception =>
                {
                    if (all.CurState == PromiseState.Pending)
                    {
                        all.Reject(exception);
                    }
                });
            }
            return all;
        }

        /// <summary>
        /// Starts each function's promise once the previous one has resolved.
        /// </summary>
        public static IPromise Sequence(params Func<IPromise>[] functions)
        {
            IPromise chain = Resolved();
            foreach (Func<IPromise> function in functions)
            {
                chain = chain.Then(function);
            }
            return chain;
        }

        internal static void PropagateUnhandledException(object sender, Exception exception)
        {
            UnhandledException?.Invoke(sender, new ExceptionEventArgs(exception));
        }

        private static Promise Resolved()
        {
            var promise = new Promise();
            promise.Resolve();
            return promise;
        }
    }
}
