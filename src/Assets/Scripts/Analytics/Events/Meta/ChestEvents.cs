using Assets.Scripts.Analytics.Events.Base;

namespace Assets.Scripts.Analytics.Events.Meta
{
    /// <summary>
    /// A chest was opened: what it gave (abilities as JSON) and, for an early open, the gems paid.
    /// </summary>
    public class ChestOpenedEvent : CobraAbstractPlayerEvent
    {
        public ChestOpenedEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.CHEST_OPENED; } }

        public string ChestType { get; set; }
        public int TotalCoinsEarned { get; set; }
        public int TotalGemsEarned { get; set; }
        public string ChestGainedAbilities { get; set; }
        public string NewAbilityTypes { get; set; }
        public int RemainingTime { get; set; }
        public int PaidGems { get; set; }
    }

    /// <summary>
    /// The round's reward chests, and how many slot chests the player now holds.
    /// </summary>
    public class ChestReceivedEvent : CobraAbstractPlayerEvent
    {
        public ChestReceivedEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.CHEST_RECEIVE; } }

        public string SlotChestType { get; set; }
        public int AvailableSlotChests { get; set; }
        public bool DidReceiveCrownChest { get; set; }
        public bool DidReceiveMonsterChest { get; set; }
        public int CrownPoints { get; set; }
    }

    /// <summary>
    /// A slot chest began unlocking; UnlockTime is when it opens.
    /// </summary>
    public class ChestUnlockedEvent : CobraAbstractPlayerEvent
    {
        public ChestUnlockedEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.CHEST_UNLOCK; } }

        public string SlotChestType { get; set; }
        public int AvailableSlotChests { get; set; }
        public int UnlockTime { get; set; }
    }
}
