/*
 * Schedules a fixed set of come-back reminders at 1, 2, 3 and 7 days, numbered 1 to 4, regardless
 * of any game state.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Notifications.Events
{
    public class DailyReminderNotificationEvent :BaseNotificationEvent
    {
        public override NotificationEventType EventType => NotificationEventType.DailyReminder;

        public override List<NotificationData> Resolve()
        {
            var result = new List<NotificationData>();
            // Each delay counts from when Resolve runs, because NotificationData's TimeSpan
            // constructor adds it to the current clock.
            result.Add(new NotificationData(TimeSpan.FromDays(1), "Come back!", "The city needs your help!", EventType, 1));
            result.Add(new NotificationData(TimeSpan.FromDays(2), "Come back!", "Monsters are attacking the city!", EventType, 2));
            result.Add(new NotificationData(TimeSpan.FromDays(3), "Come back!", "You received an EPIC chest!", EventType, 3));
            result.Add(new NotificationData(TimeSpan.FromDays(7), "Come back!", "You received a LEGENDARY chest!", EventType, 4));
            return result;
        }
    }

}
