/*
 * Counts down whole seconds for any number of timers held in one static list. The static
 * constructor hooks the helper object's per-frame update and pause events. Each frame, every timer
 * advances by scaled or unscaled delta time, and on resume the wall-clock time spent paused is
 * applied to all timers at once. Fractions accumulate until a full second passes; then
 * RemainingTime drops and the tick callback fires. A finished timer runs its completion callback
 * and leaves the list.
 */
using System;
using System.Collections.Generic;
using MideRel.Utils;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public class Timer : IDisposable
    {
        private static readonly List<Timer> Timers = new List<Timer>();
        private static DateTime _timePaused = DateTime.Now;

        private readonly bool _ignoreTimescale;
        private readonly Action<int> _onTickCallback;
        private readonly Action _onCompletedCallback;
        private float _lastTickTime;

        static Timer()
        {
            JBMonoHelper.HelperGameObject.OnUpdateFrame += UpdateTimersEveryFrame;
            JBMonoHelper.HelperGameObject.ApplicationPause += OnApplicationPause;
        }

        /// <summary>
        /// A non-positive time only logs a warning and runs the completion callback, and the timer
        /// is never registered. Otherwise the tick callback fires once with the starting value
        /// before any time passes.
        /// </summary>
        public Timer(int remainingTime, Action<int> onTickCallback, bool ignoreTimescale = false, Action onCompleteCallback = null)
        {
            if (remainingTime <= 0)
            {
                Debug.LogWarning("Tried to start timer with non-positive time.");
                onCompleteCallback.SafeInvoke();
                return;
            }

            this.RemainingTime = remainingTime;
            this._onTickCallback = onTickCallback;
            this._ignoreTimescale = ignoreTimescale;
            this._onCompletedCallback = onCompleteCallback;
            this._onTickCallback.SafeInvoke(remainingTime);
            Timers.Add(this);
        }

        private static void OnApplicationPause(bool didPause)
        {
            if (didPause)
            {
                _timePaused = DateTime.Now;
                return;
            }

            TimeSpan elapsedTime = DateTime.Now - _timePaused;
            // The loops run backwards because Dispose removes the current timer from the list
            // mid-loop.
            for (int i = Timers.Count - 1; i >= 0; i--)
            {
                var timer = Timers[i];

                // Offline Time doesn't respect individual timer's timescale
                timer.Update((float)elapsedTime.TotalSeconds);
                if (timer.Finished)
                {
                    timer.Dispose();
                }
            }
        }

        private static void UpdateTimersEveryFrame()
        {
            for (int i = Timers.Count - 1; i >= 0; i--)
            {
                var timer = Timers[i];
                float deltaTime = !timer._ignoreTimescale ? Time.deltaTime : Time.unscaledDeltaTime;
                timer.Update(deltaTime);
                if (timer.Finished)
                {
                    timer.Dispose();
                }
            }
        }

        public bool Finished => RemainingTime <= 0;
        public int RemainingTime { get; private set; }

        private void Update(float deltaTime)
        {
            // If ignore timescale is on, we also want to not care if the game is paused (time is zero)
            if (!this._ignoreTimescale && Time.timeScale == 0)
            {
                return;
            }

            this._lastTickTime += deltaTime;

            if (ShouldTick())
            {
                this._onTickCallback.SafeInvoke(RemainingTime);
            }

            if (this.Finished)
            {
                this._onCompletedCallback.SafeInvoke();
            }
        }

        private bool ShouldTick()
        {
            // Example: 2.5 accumulated seconds pass the loop twice, leaving 0.5, lowering
            // RemainingTime by 2 and giving one tick callback. A long absence can drive
            // RemainingTime below zero: a timer at 10 with 25.3 seconds away ends at -15.
            if (this._lastTickTime < 1)
            {
                return false;
            }

            while (this._lastTickTime > 1)
            {
                this._lastTickTime--;
                RemainingTime -= 1;
            }
            return true;
        }


        /// <summary>
        /// Calling Dispose directly stops the timer without running its completion callback.
        /// </summary>
        public void Dispose()
        {
            Timers.Remove(this);
        }
    }
}
