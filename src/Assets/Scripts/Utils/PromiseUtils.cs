using System;
using System.Collections;
using MideRel.Utils;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Promises that resolve on the game's frames: after a time, after frames end, or once a condition holds.
    /// </summary>
    public static class PromiseUtils
    {
        /// <summary>
        /// The waits run as coroutines of the shared helper object, which lives across scene loads.
        /// </summary>
        private static IPromise Run(Func<Promise, IEnumerator> routine)
        {
            var promise = new Promise();
            JBMonoHelper.HelperGameObject.StartCoroutine(routine(promise));
            return promise;
        }

        /// <summary>
        /// Resolves once the condition holds (at once if it already does); rejects with a TimeoutException when it
        /// still does not after <paramref name="timeout"/> seconds.
        /// </summary>
        public static IPromise WaitForCondition(Func<bool> condition, float timeout)
        {
            return Run(promise => WaitForConditionRoutine(promise, condition, timeout));
        }

        private static IEnumerator WaitForConditionRoutine(Promise promise, Func<bool> condition, float timeout)
        {
            var elapsed = 0f;
            while (!condition())
            {
                if (elapsed >= timeout)
                {
                    promise.Reject(new TimeoutException("Condition not met within " + timeout + " seconds"));
                    yield break;
                }
                yield return null;
                elapsed += Time.deltaTime;
            }
            promise.Resolve();
        }

        public static IPromise WaitFor(float seconds)
        {
            return Run(promise => WaitForRoutine(promise, seconds));
        }

        private static IEnumerator WaitForRoutine(Promise promise, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            promise.Resolve();
        }

        /// <summary>
        /// Resolves at the end of the frame that is <paramref name="frames"/> frames ahead (the current one for 1).
        /// </summary>
        public static IPromise WaitForEndOfFrame(int frames = 1)
        {
            return Run(promise => WaitForEndOfFrameRoutine(promise, frames));
        }

        private static IEnumerator WaitForEndOfFrameRoutine(Promise promise, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                yield return new WaitForEndOfFrame();
            }
            promise.Resolve();
        }

        /// <summary>
        /// Logs every promise rejection that no handler catches; listening twice logs once.
        /// </summary>
        public static void ListenToUnhandledPromiseExceptions()
        {
            Promise.UnhandledException -= OnUnhandledException;
            Promise.UnhandledException += OnUnhandledException;
        }

        private static void OnUnhandledException(object sender, ExceptionEventArgs e)
        {
            Debug.LogException(e.Exception);
        }
    }
}
