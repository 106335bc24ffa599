/*
 * Three analytics event types for spending: an armory upgrade, a store purchase paid in game
 * currency, and a step of a real-money purchase. Each takes only the player id in its constructor
 * and returns a fixed name from AnalyticsEventNames. Every other field is a settable property that
 * keeps its default, null or 0, unless the caller fills it.
 */
using Assets.Scripts.Analytics.Events.Base;

namespace Assets.Scripts.Analytics.Events.Meta
{
    /// <summary>
    /// An ability upgraded in the armory, with up to three of its attributes' gains and new values.
    /// </summary>
    public class ItemUpgradeEvent : CobraAbstractPlayerEvent
    {
        public ItemUpgradeEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.ABILITY_UPRGADE; } }

        public string AbilityType { get; set; }
        public int AbilityLevel { get; set; }
        public string UnitMetaType { get; set; }
        public string UnitType { get; set; }
        public string AbilityCategoryType { get; set; }
        public string CurrencyType { get; set; }
        /// <summary>
        /// The price is an int here but a float in InnerPurchaseEvent.
        /// </summary>
        public int CurrencyPrice { get; set; }
        /// <summary>
        /// Attributes fill three numbered slots of name, gain and resulting value. An ability with
        /// fewer attributes leaves the remaining slots null and 0, and a fourth attribute has no
        /// slot.
        /// </summary>
        public string ItemParameter1 { get; set; }
        public float UpgradeParameter1 { get; set; }
        public float BalanceParameter1 { get; set; }
        public string ItemParameter2 { get; set; }
        public float UpgradeParameter2 { get; set; }
        public float BalanceParameter2 { get; set; }
        public string ItemParameter3 { get; set; }
        public float UpgradeParameter3 { get; set; }
        public float BalanceParameter3 { get; set; }
    }

    /// <summary>
    /// A store package bought with coins or gems, and how the purchase ended.
    /// </summary>
    public class InnerPurchaseEvent : CobraAbstractPlayerEvent
    {
        public InnerPurchaseEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.STORE_ACQUIRE; } }

        public string JellyPackageID { get; set; }
        public string CurrencyType { get; set; }
        public float CurrencyPrice { get; set; }
        public string ItemName { get; set; }
        public string ItemType { get; set; }
        public int ItemAmount { get; set; }
        /// <summary>
        /// The status is a free string, not an enum, so any text is accepted.
        /// </summary>
        public string PurchaseStatus { get; set; }
        public string InAppData { get; set; }
        public string TriggeredBy { get; set; }
        public string TriggeredByData { get; set; }
    }

    /// <summary>
    /// A step of a real-money purchase (opened, approved, cancelled, failed) with its transaction's ids.
    /// </summary>
    public class InAppPurchaseEvent : CobraAbstractPlayerEvent
    {
        public InAppPurchaseEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.INAPP_PURCHASE; } }

        public string ActionType { get; set; }
        public string TriggeredBy { get; set; }
        public string TriggeredByData { get; set; }
        public string VendorPackageID { get; set; }
        public string InfraTransactionID { get; set; }
        public string VendorTransactionID { get; set; }
        public string JellyPackageID { get; set; }
        public float ItemPrice { get; set; }
        public string ItemType { get; set; }
        public int ItemAmount { get; set; }
        /// <summary>
        /// ItemTypeAmount is a separate string alongside ItemType and ItemAmount; nothing here
        /// derives it from them.
        /// </summary>
        public string ItemTypeAmount { get; set; }
        public string InAppData { get; set; }
    }
}
