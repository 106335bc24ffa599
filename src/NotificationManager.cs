using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Notifications;
using Assets.Scripts.Notifications.Events;
using LocalNotifications;
using UnityEngine;

/// <summary>
/// Schedules the game's local notifications and holds the push device token the login sends.
/// Each registered event replaces the notifications of its type; notifications due at the same minute are merged
/// into one.
/// </summary>
public static class NotificationManager
{
    private static readonly Dictionary<NotificationEventType, List<NotificationData>> _notificationsByType =
        new Dictionary<NotificationEventType, List<NotificationData>>();

    public static event Action<string> OnInitialized;

    public static string DeviceToken { get; private set; }

    /// <summary>
    /// Clears what an earlier run scheduled and registers for push; OnInitialized tells the token.
    /// </summary>
    public static void Initialize()
    {
        _notificationsByType.Clear();
        LocalNotificationService.CancelAll();
        LocalNotificationService.RegisterForPush(OnPushTokenReceived);
    }

    private static void OnPushTokenReceived(string token)
    {
        DeviceToken = token;
        OnInitialized.SafeInvoke(token, true);
    }

    public static void RegisterNotificationEvent(BaseNotificationEvent notificationEvent)
    {
        _notificationsByType[notificationEvent.EventType] = notificationEvent.Resolve();
        Reschedule();
    }

    private static void Reschedule()
    {
        LocalNotificationService.CancelAll();

        var now = DateTime.Now;
        var sameMinuteGroups = _notificationsByType.Values.SelectMany(list => list)
            .Where(notification => notification.TriggerWhen > now)
            .GroupBy(notification => notification.TriggerWhen.Ticks / TimeSpan.TicksPerMinute);

        foreach (var group in sameMinuteGroups)
        {
            var first = group.First();
            var merged = new NotificationData(first.TriggerWhen, first.Title, first.Text, first.EventType, first.Number);
            foreach (var other in group.Skip(1))
            {
                merged.MergeNotifications(other);
            }

            LocalNotificationService.Schedule(new ScheduledNotification
            {
                Id = (int)merged.EventType * 100 + merged.Number,
                FireTime = merged.TriggerWhen,
                Title = merged.Title,
                Text = merged.Text
            });
        }
        Debug.Log("Local notifications scheduled: " + LocalNotificationService.Scheduled.Count());
    }
}
