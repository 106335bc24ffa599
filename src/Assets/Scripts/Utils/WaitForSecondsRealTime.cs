using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Waits the given seconds of real time, so the wait runs at the same pace whatever the time scale.
    /// </summary>
    public class WaitForSecondsRealTime : CustomYieldInstruction
    {
        private readonly float _waitUntil;

        public WaitForSecondsRealTime(float seconds)
        {
            _waitUntil = Time.realtimeSinceStartup + seconds;
        }

        public override bool keepWaiting { get { return Time.realtimeSinceStartup < _waitUntil; } }
    }
}
