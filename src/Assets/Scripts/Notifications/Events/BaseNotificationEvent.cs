/*
 * Base for notification events. It records the creation time, which subclasses use to schedule
 * absolute times, and each subclass turns its state into a list of NotificationData through
 * Resolve.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Notifications.Events
{
    public abstract class BaseNotificationEvent
    {
        /// <summary>
        /// One minute; UnearnedChestRemainderDelay below is one hour, since the arguments are
        /// hours, minutes and seconds.
        /// </summary>
        protected static readonly TimeSpan ForgotToOpenChestRemainderDelay = new TimeSpan(0, 1, 0);
        protected static readonly TimeSpan UnearnedChestRemainderDelay = new TimeSpan(1, 0, 0);

        protected BaseNotificationEvent()
        {
            // Local time; the offsets in seconds that subclasses add are measured from here.
            CreationTime = DateTime.Now;
        }

        public abstract NotificationEventType EventType { get; }

        protected DateTime CreationTime { get; private set; }

        public abstract List<NotificationData> Resolve();
    }
}
