// Stand-in for the RSG promise library (C-Sharp-Promise), written from this project's callers:
// promises that resolve on the updates of their owner's frame loop.
using System;
using System.Collections.Generic;

namespace RSG
{
    /// <summary>
    /// What a wait's predicate is told on each update.
    /// </summary>
    public struct TimeData
    {
        /// <summary>Seconds of updates since the wait began.</summary>
        public float elapsedTime;
    }

    public class PromiseTimer
    {
        private class Wait
        {
            public Func<TimeData, bool> Predicate;
            public Promise Promise;
            public float StartTime;
        }

        private readonly List<Wait> _waits = new List<Wait>();
        private float _currentTime;

        public IPromise WaitFor(float seconds)
        {
            return WaitUntil(timeData => timeData.elapsedTime >= seconds);
        }

        /// <summary>
        /// Resolves on the first update whose predicate holds; rejects if the predicate throws.
        /// </summary>
        public IPromise WaitUntil(Func<TimeData, bool> predicate)
        {
            var wait = new Wait { Predicate = predicate, Promise = new Promise(), StartTime = _currentTime };
            _waits.Add(wait);
            return wait.Promise;
        }

        public void Update(float deltaTime)
        {
            _currentTime += deltaTime;
            foreach (Wait wait in _waits.ToArray())
            {
                bool done;
                try
                {
                    done = wait.Predicate(new TimeData { elapsedTime = _currentTime - wait.StartTime });
                }
                catch (Exception exception)
                {
                    _waits.Remove(wait);
                    wait.Promise.Reject(exception);
                    continue;
                }
                if (done)
                {
                    _waits.Remove(wait);
                    wait.Promise.Resolve();
                }
            }
        }
    }
}
