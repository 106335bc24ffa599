/*
 * Schedules free-chest notifications from the current number of free chests and the seconds until
 * the next one. It adds a one-minute reminder when a chest is already waiting, plus one received
 * notification for each free chest still missing below two.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Notifications.Events
{
    public class FreeChestNotificationEvent : BaseNotificationEvent
    {
        private readonly int _currentFreeChests;
        private readonly float _nextFreeChestIn;

        public FreeChestNotificationEvent(int currentFreeChests, float nextFreeChestIn)
        {
            _currentFreeChests = currentFreeChests;
            _nextFreeChestIn = nextFreeChestIn;
        }

        public override NotificationEventType EventType => NotificationEventType.FreeChest;

        public override List<NotificationData> Resolve()
        {
            var result = new List<NotificationData>();

            if (_currentFreeChests > 0)
            {
                result.Add(new NotificationData(ForgotToOpenChestRemainderDelay, "Oops!",
                    "You forgot to open your free chest!", EventType, 1));
            }

            if (_nextFreeChestIn > 0)
            {
                var notificationOffset = 0;
                var availableChestTimestamp = CreationTime.AddSeconds(_nextFreeChestIn);
                // Two is the cap. With 0 chests and 600 seconds, this adds Number 2 ten minutes
                // after creation and Number 3 four hours later; with 1 chest it adds only the
                // first, and with 2 or more, none.
                for (var i = _currentFreeChests; i < 2; i++)
                {
                    result.Add(new NotificationData(availableChestTimestamp, "Free chest!", "You received a free chest!",
                        EventType, 2 + notificationOffset));
                    availableChestTimestamp = availableChestTimestamp.AddHours(4);
                    notificationOffset++;
                }
            }

            return result;
        }
    }
}
