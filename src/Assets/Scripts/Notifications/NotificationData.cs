/*
 * Holds one scheduled notification: trigger time, title, text, event type and a number. The
 * TimeSpan constructor turns a delay into an absolute time from the current clock. After
 * construction, MergeNotifications is the only member that changes a field.
 */
using System;

namespace Assets.Scripts.Notifications
{
    public class NotificationData
    {
        public NotificationData(DateTime triggerWhen, string title, string text, NotificationEventType eventType,
            int number)
        {
            TriggerWhen = triggerWhen;
            Title = title;
            Text = text;
            EventType = eventType;
            Number = number;
        }

        public NotificationData(TimeSpan triggerWhen, string title, string text, NotificationEventType eventType,
            int number)
        {
            // Measured from when this object is built, not from the event's CreationTime.
            TriggerWhen = DateTime.Now.Add(triggerWhen);
            Title = title;
            Text = text;
            EventType = eventType;
            Number = number;
        }

        public int Number { get; private set; }

        public DateTime TriggerWhen { get; private set; }

        public string Title { get; private set; }

        public string Text { get; private set; }

        public NotificationEventType EventType { get; private set; }

        /// <summary>
        /// Appends the other notification's text on a new line; this instance's time, title, number
        /// and type stay as they are.
        /// </summary>
        public void MergeNotifications(NotificationData notificationData)
        {
            Text = Text + "\n" + notificationData.Text;
        }
    }
}
