/*
 * Four analytics event types for the tutorial: start and end of the whole tutorial, and start and
 * end of one phase. Each passes the player id to CobraAbstractPlayerEvent and reports a fixed name
 * from AnalyticsEventNames. The phase events also carry Type and Phase strings, which stay null
 * until the caller sets them.
 */
using Assets.Scripts.Analytics;
using Assets.Scripts.Analytics.Events.Base;

namespace Analytics.Events.Tutorial
{
    public class TutorialStartEvent : CobraAbstractPlayerEvent
    {
        public TutorialStartEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.TUTORIAL_START; } }
    }

    public class TutorialEndEvent : CobraAbstractPlayerEvent
    {
        public TutorialEndEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.TUTORIAL_END; } }
    }

    /// <summary>
    /// A tutorial phase began; Type says whether a lobby or a game phase.
    /// </summary>
    public class TutorialPhaseStartEvent : CobraAbstractPlayerEvent
    {
        public TutorialPhaseStartEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.TUTORIAL_PHASE_START; } }

        /// <summary>
        /// Type and Phase are set after construction, since the constructor takes only the player
        /// id.
        /// </summary>
        public string Type { get; set; }
        public string Phase { get; set; }
    }

    public class TutorialPhaseEndEvent : CobraAbstractPlayerEvent
    {
        public TutorialPhaseEndEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.TUTORIAL_PHASE_END; } }

        /// <summary>
        /// These are the same two fields as on TutorialPhaseStartEvent, set the same way after
        /// construction.
        /// </summary>
        public string Type { get; set; }
        public string Phase { get; set; }
    }
}
