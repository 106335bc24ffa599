// Stand-in for the RSG promise library (C-Sharp-Promise), written from this project's callers:
// the promise of a value, its chaining and All.
using System;
using System.Collections.Generic;

namespace RSG
{
    public interface IPromise<T>
    {
        IPromise Then(Action<T> onResolved);

        /// <summary>
        /// The returned promise resolves with this one's value, or with the default value once the
        /// handler has taken a rejection.
        /// </summary>
        IPromise<T> Catch(Action<Exception> onRejected);

        /// <summary>
        /// Ends a chain: a rejection that reaches it is raised as <see cref="Promise.UnhandledException"/>.
        /// </summary>
        void Done(Action<T> onResolved);
    }

    public class Promise<T> : PromiseBase, IPromise<T>
    {
        private T _value;

        public Promise()
        {
        }

        public Promise(Action<Action<T>, Action<Exception>> resolver)
        {
            Run(this, () => resolver(Resolve, Reject));
        }

        public void Resolve(T value)
        {
            if (CurState == PromiseState.Pending)
            {
                _value = value;
            }
            Settle(PromiseState.Resolved, null);
        }

        public void Reject(Exception exception)
        {
            Settle(PromiseState.Rejected, exception);
        }

        public IPromise Then(Action<T> onResolved)
        {
            var next = new Promise();
            Chain(next, () =>
            {
                onResolved(_value);
                next.Resolve();
            });
            return next;
        }

        public IPromise<T> Catch(Action<Exception> onRejected)
        {
            var next = new Promise<T>();
            WhenSettled(() => Run(next, () =>
            {
                if (CurState == PromiseState.Rejected)
                {
                    onRejected(RejectionException);
                }
                next.Resolve(_value);
            }));
            return next;
        }

        public void Done(Action<T> onResolved)
        {
            Then(onResolved).Catch(exception => Promise.PropagateUnhandledException(this, exception));
        }

        /// <summary>
        /// Resolves with every value, in the order of the promises, once all have resolved; rejects
        /// with the first rejection.
        /// </summary>
        public static IPromise<IEnumerable<T>> All(params IPromise<T>[] promises)
        {
            var all = new Promise<IEnumerable<T>>();
            var values = new T[promises.Length];
            int remaining = promises.Length;
            if (remaining == 0)
            {
                all.Resolve(values);
            }
            for (int i = 0; i < promises.Length; i++)
            {
                int index = i;
                promises[i].Then(value =>
                {
                    values[index] = value;
                    remaining--;
                    if (remaining == 0 && all.CurState == PromiseState.Pending)
                    {
                        all.Resolve(values);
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
    }
}
