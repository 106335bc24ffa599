/*
 * Daily bonus notifications that report the MutationChest event type but show the name "Star
 * chest" in titles, lowercased in texts.
 */
using Assets.Scripts.Types;

namespace Assets.Scripts.Notifications.Events
{
    public class MutationChestNotificationEvent : BaseDailyChestBonusNotificationEvent
    {
        public MutationChestNotificationEvent(DailyChestStateType dailyChestState, float chestEarnUnlockIn) : base(
            dailyChestState, chestEarnUnlockIn)
        {
        }

        public override NotificationEventType EventType => NotificationEventType.MutationChest;

        protected override string ChestName => "Star chest";
    }
}
