/*
 * Builds army-chest notifications from a snapshot of chest counts and the running unlock timer.
 * Resolve adds a one-minute reminder when an unlocked chest is waiting. It then adds either a
 * notification for the moment the unlocking chest finishes, or, when nothing is unlocking but
 * locked chests remain, a one-minute reminder to start one.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Networking.Meta.Types;

namespace Assets.Scripts.Notifications.Events
{
    public class ArmyChestNotificationEvent : BaseNotificationEvent
    {
        private readonly ChestType _chestTypeBeingUnlocked;
        /// <summary>
        /// Seconds from CreationTime until the chest finishes unlocking; only values above zero
        /// schedule a notification.
        /// </summary>
        private readonly float _chestUnlockedIn;
        private readonly int _totalLockedChests;
        private readonly int _totalUnlockedChests;

        public ArmyChestNotificationEvent(ChestType chestTypeBeingUnlocked, float chestUnlockedIn, int totalLockedChests, int totalUnlockedChests)
        {
            _chestTypeBeingUnlocked = chestTypeBeingUnlocked;
            _chestUnlockedIn = chestUnlockedIn;
            _totalLockedChests = totalLockedChests;
            _totalUnlockedChests = totalUnlockedChests;
        }

        public override NotificationEventType EventType => NotificationEventType.ArmyChest;

        public override List<NotificationData> Resolve()
        {
            var result = new List<NotificationData>();

            if (_totalUnlockedChests > 0)
            {
                result.Add(new NotificationData(ForgotToOpenChestRemainderDelay, "Oops!", "You have an army chest ready to open!",
                    EventType, 1));
            }

            // The two branches both use Number 2, and at most one of them runs. For example, 1800
            // seconds schedules the ready notification half an hour after the event was created,
            // with the chest type's enum name in the title and text.
            if (_chestTypeBeingUnlocked != ChestType.None && _chestUnlockedIn > 0)
            {
                result.Add(new NotificationData(CreationTime.AddSeconds(_chestUnlockedIn), 
                    string.Format("{0} ready!",_chestTypeBeingUnlocked),
                    String.Format("Your {0} chest is ready to open!",_chestTypeBeingUnlocked) ,EventType, 2));
            }
            else if (_chestTypeBeingUnlocked == ChestType.None && _totalLockedChests > 0)
            {
                result.Add(new NotificationData(ForgotToOpenChestRemainderDelay, "Oops!",
                    "You forgot to begin unlocking an army chest!", EventType, 2));
            }

            return result;
        }
    }
}
