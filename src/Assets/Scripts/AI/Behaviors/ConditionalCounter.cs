using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    /// <summary>
    /// Shared by a bot's reaction conditionals: when each began to hold, and which one fired last
    /// (the current one).
    /// </summary>
    public class ConditionalCounter : MonoBehaviour
    {
        private readonly Dictionary<ReactionConditional, float> _startTimes = new Dictionary<ReactionConditional, float>();

        private ReactionConditional _current;

        public void Add(ReactionConditional conditional)
        {
            _startTimes[conditional] = Time.time;
        }

        public void Remove(ReactionConditional conditional)
        {
            _startTimes.Remove(conditional);
        }

        /// <summary>
        /// The time the conditional began to hold, or -1 when it is not tracked.
        /// </summary>
        public float Get(ReactionConditional conditional)
        {
            float startTime;
            return _startTimes.TryGetValue(conditional, out startTime) ? startTime : -1f;
        }

        public bool IsCurrent(ReactionConditional conditional)
        {
            return _current == conditional;
        }

        public void SetCurrent(ReactionConditional conditional)
        {
            _current = conditional;
        }

        public void Clear()
        {
            _startTimes.Clear();
        }
    }
}
