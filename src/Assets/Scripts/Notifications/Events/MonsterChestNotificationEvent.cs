/*
 * Monster chest variant of the daily bonus notifications: it supplies its event type and the name
 * "Monster chest", used in every title and text.
 */
using Assets.Scripts.Types;

namespace Assets.Scripts.Notifications.Events
{
    public class MonsterChestNotificationEvent : BaseDailyChestBonusNotificationEvent
    {
        public MonsterChestNotificationEvent(DailyChestStateType dailyChestState, float chestEarnUnlockIn) :
            base(dailyChestState,
                chestEarnUnlockIn)
        {
        }

        public override NotificationEventType EventType => NotificationEventType.MonsterChest;

        protected override string ChestName => "Monster chest";
    }
}
