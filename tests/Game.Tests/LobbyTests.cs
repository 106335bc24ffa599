/*
 * Registers chest notification events with NotificationManager and reads the local notifications
 * it schedules. It checks that a free chest with time left gets two fire times, and that events
 * due in the same minute share one notification.
 */
using System;
using System.Linq;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Notifications.Events;
using LocalNotifications;
using Xunit;

namespace Game.Tests
{
    public class LobbyTests : FreshProcess
    {
        [Fact]
        public void ChestNotificationEventsResolveToTheirTriggerTimesAndSameMinuteOnesMerge()
        {
            NotificationManager.Initialize();
            Assert.NotNull(NotificationManager.DeviceToken);

            var registeredAt = DateTime.Now;
            // A free chest 600 seconds away schedules one notification at 600 seconds and another
            // four hours later, each checked to within a second.
            NotificationManager.RegisterNotificationEvent(new FreeChestNotificationEvent(0, 600f));

            var fireTimes = LocalNotificationService.Scheduled.Select(n => n.FireTime).OrderBy(t => t).ToArray();
            Assert.Equal(2, fireTimes.Length);
            Assert.InRange((fireTimes[0] - registeredAt).TotalSeconds, 599, 601);
            Assert.InRange((fireTimes[1] - registeredAt).TotalSeconds, 4 * 3600 + 599, 4 * 3600 + 601);

            // A ready army chest and a stored free chest both remind after a minute: one notification tells both.
            NotificationManager.RegisterNotificationEvent(new ArmyChestNotificationEvent(ChestType.None, 0f, 0, 1));
            NotificationManager.RegisterNotificationEvent(new FreeChestNotificationEvent(1, 600f));
            // Single requires exactly one notification due within two minutes, whose text lines
            // carry both messages.
            var reminder = LocalNotificationService.Scheduled.Single(n => (n.FireTime - registeredAt).TotalSeconds < 120);
            Assert.Equal(new[] { "You forgot to open your free chest!", "You have an army chest ready to open!" },
                reminder.Text.Split('\n').OrderBy(line => line));
        }
    }
}
