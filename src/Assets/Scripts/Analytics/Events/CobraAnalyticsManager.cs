using System.Collections.Generic;
using MideRel.Analytics;
using MideRel.Analytics.Configuration;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Analytics.Events
{
    /// <summary>
    /// Hands the game's analytics events to the analytics service: at once, or queued until the next submit. No
    /// analytics service is reached from here; each event handed over is written to the log as its name and JSON.
    /// </summary>
    public class CobraAnalyticsManager
    {
        private readonly List<AbstractAnalyticsEvent> _pendingEvents = new List<AbstractAnalyticsEvent>();

        public void LogEvent(AbstractAnalyticsEvent analyticsEvent)
        {
            _pendingEvents.Add(analyticsEvent);
        }

        public void LogImmediateEvent(AbstractAnalyticsEvent analyticsEvent)
        {
            Send(analyticsEvent);
        }

        public void SubmitAllPendingEvents()
        {
            foreach (var analyticsEvent in _pendingEvents)
            {
                Send(analyticsEvent);
            }
            _pendingEvents.Clear();
        }

        private static void Send(AbstractAnalyticsEvent analyticsEvent)
        {
            Debug.LogFormat("Analytics event {0}: {1}", analyticsEvent.EventName, JsonConvert.SerializeObject(analyticsEvent));
        }
    }

    public static class CobraAnalyticsManagerInitialiser
    {
        public static CobraAnalyticsManager InstantiateAnalyticsManager(AnalyticsManagerConfiguration configuration)
        {
            return configuration == null ? null : new CobraAnalyticsManager();
        }
    }
}
