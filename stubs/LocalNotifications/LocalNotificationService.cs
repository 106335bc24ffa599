// Stand-in for the operating system's local-notification and push service, written from this project's callers
// (NotificationManager): it keeps the notifications scheduled on it and hands out a push device token; nothing is
// shown and no push service is reached.
using System;
using System.Collections.Generic;

namespace LocalNotifications
{
    public class ScheduledNotification
    {
        public int Id;
        public DateTime FireTime;
        public string Title;
        public string Text;
    }

    public static class LocalNotificationService
    {
        private static readonly Dictionary<int, ScheduledNotification> ScheduledById = new Dictionary<int, ScheduledNotification>();

        /// <summary>The notifications waiting to be shown.</summary>
        public static IEnumerable<ScheduledNotification> Scheduled => ScheduledById.Values;

        /// <summary>Schedules a notification; one with the same id replaces it.</summary>
        public static void Schedule(ScheduledNotification notification) => ScheduledById[notification.Id] = notification;

        public static void CancelAll() => ScheduledById.Clear();

        /// <summary>Registers the device for push; the token is answered at once, the same for the whole run.</summary>
        public static void RegisterForPush(Action<string> tokenReceived) => tokenReceived(DeviceToken);

        private static readonly string DeviceToken = Guid.NewGuid().ToString("N");
    }
}
