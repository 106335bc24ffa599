/*
 * Defines analytics events for the lobby, armory, store, generic popups and promotional popups.
 * Each class only forwards the player id to its base constructor and overrides EventName with a
 * constant from AnalyticsEventNames, so the name is fixed per type, not per instance. Extra detail
 * fields are plain settable strings filled in after construction.
 */
using Analytics.Events.Base;
using Assets.Scripts.Analytics;
using Assets.Scripts.Analytics.Events.Base;

namespace Analytics.Events.Meta
{
    /// <summary>
    /// Enter and exit are separate types with separate name constants, and nothing here ties an
    /// exit to its earlier enter.
    /// </summary>
    public class EnterLobbyEvent : CobraAbstractPlayerEvent
    {
        public EnterLobbyEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.LOBBY_ENTER; } }
    }

    public class ExitLobbyEvent : CobraAbstractPlayerEvent
    {
        public ExitLobbyEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.LOBBY_EXIT; } }
    }

    public class EnterArmoryEvent : CobraAbstractPlayerEvent
    {
        public EnterArmoryEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.ARMORY_ENTER; } }
    }

    public class ExitArmoryEvent : CobraAbstractPlayerEvent
    {
        public ExitArmoryEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.ARMORY_EXIT; } }
    }

    /// <summary>
    /// The store was opened; TriggeredBy says from where.
    /// </summary>
    public class StoreOpenedEvent : CobraAbstractPlayerEvent
    {
        public StoreOpenedEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.STORE_OPENED; } }

        /// <summary>
        /// The constructor does not set this, so it stays null unless the caller assigns it.
        /// </summary>
        public string TriggeredBy { get; set; }
        /// <summary>
        /// Also optional and null when left unset.
        /// </summary>
        public string TriggeredByData { get; set; }
    }

    public class StoreClosedEvent : CobraAbstractPlayerEvent
    {
        public StoreClosedEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.STORE_CLOSED; } }

        /// <summary>
        /// These fields match StoreOpenedEvent's, but each instance's values are set separately and
        /// are not copied from an opening event.
        /// </summary>
        public string TriggeredBy { get; set; }
        public string TriggeredByData { get; set; }
    }

    public class PopupOpenedEvent : CobraAbstractPlayerEvent
    {
        public PopupOpenedEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.POPUP_OPENED; } }

        /// <summary>
        /// Both strings are null until set; LastScreen exists only on the opened event, while the
        /// closed event has ActionTaken instead.
        /// </summary>
        public string PopupType { get; set; }
        public string LastScreen { get; set; }
    }

    public class PopupClosedEvent : CobraAbstractPlayerEvent
    {
        public PopupClosedEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.POPUP_CLOSED; } }

        public string PopupType { get; set; }
        public string ActionTaken { get; set; }
    }

    /// <summary>
    /// Any promo-specific fields come from BasePromoPopupEvent; this class only supplies the name.
    /// </summary>
    public class PromoPopupOpenEvent : BasePromoPopupEvent
    {
        public PromoPopupOpenEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.PROMO_POPUP_OPEN; } }
    }

    public class PromoPopupCloseEvent : BasePromoPopupEvent
    {
        public PromoPopupCloseEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.PROMO_POPUP_CLOSE; } }
    }

    /// <summary>
    /// A promotional popup that could not be shown, and why.
    /// </summary>
    public class PromoPopupFailEvent : CobraAbstractPlayerEvent
    {
        /// <summary>
        /// Derives from CobraAbstractPlayerEvent, not BasePromoPopupEvent, so its only extra field
        /// is PromoFailType.
        /// </summary>
        public PromoPopupFailEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.PROMO_POPUP_FAIL; } }

        public string PromoFailType { get; set; }
    }
}
