using Assets.Scripts.Analytics.Events.Base;

namespace Assets.Scripts.Analytics.Events
{
    /// <summary>
    /// A session's start or end, with the chests the player holds at that moment.
    /// </summary>
    public abstract class BaseSessionEvent : CobraAbstractPlayerEvent
    {
        protected BaseSessionEvent(string playerId) : base(playerId)
        {
        }

        public int AvailableFreeChests { get; set; }
        public int AvailableCommonChests { get; set; }
        public int AvailableLimitedChests { get; set; }
        public int AvailableRareChests { get; set; }
        public int AvailableExtraordinaryChests { get; set; }
        public int AvailableMonsterChests { get; set; }
        public int AvailableStarChests { get; set; }
    }

    /// <summary>
    /// A session began: the player, the device and the connection.
    /// </summary>
    public class StartSessionEvent : BaseSessionEvent
    {
        public StartSessionEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.START_SESSION; } }

        public string PlayerID { get; set; }
        public string PlayerName { get; set; }
        public string TimeZone { get; set; }
        public string Device { get; set; }
        public string OperatingSystem { get; set; }
        public string SystemLanguage { get; set; }
        public string ConnectionType { get; set; }
        public bool IsOnTutorial { get; set; }
        public int AvailableUniqueChests { get; set; }
    }

    /// <summary>
    /// A session ended: what happened in it and what it earned and spent.
    /// </summary>
    public class EndSessionEvent : BaseSessionEvent
    {
        public EndSessionEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.END_SESSION; } }

        public int EnterLobbyCount { get; set; }
        public int SessionDuration { get; set; }
        public int TotalRoundsInSession { get; set; }
        public int TotalWinsInSession { get; set; }
        public int TotalCoinsEarned { get; set; }
        public int TotalGemsEarned { get; set; }
        public int GemsUsedInSession { get; set; }
        public int CoinsUsedInSession { get; set; }
        public int AvailableUniquehests { get; set; }
    }

    /// <summary>
    /// A lost connection to the game server, and the kind of disconnection.
    /// </summary>
    public class ConnectionErrorEvent : CobraAbstractPlayerEvent
    {
        public ConnectionErrorEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.CONNECTION_ERROR; } }

        public string ErrorType { get; set; }
    }

    /// <summary>
    /// The player opened the game from a local notification.
    /// </summary>
    public class NotificationClickedEvent : CobraAbstractPlayerEvent
    {
        public NotificationClickedEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.NOTIFICATION_CLICK; } }

        public int NotificationId { get; set; }
    }

    /// <summary>
    /// Where the player came from, as the attribution service told it.
    /// </summary>
    public class PlayerAttributionEvent : CobraAbstractPlayerEvent
    {
        public PlayerAttributionEvent(string playerId, System.Collections.Generic.IDictionary<string, string> attributionData) : base(playerId)
        {
            AttributionData = attributionData;
        }

        public override string EventName { get { return AnalyticsEventNames.PLAYER_ATTRIBUTION; } }

        public System.Collections.Generic.IDictionary<string, string> AttributionData { get; private set; }
    }

    /// <summary>
    /// Adds to the player's profile counters (one more login).
    /// </summary>
    public class CobraPlayerAddEvent : CobraAbstractPlayerEvent
    {
        public CobraPlayerAddEvent(string playerId) : base(playerId)
        {
        }

        public int LoginCount { get; set; }
    }

    /// <summary>
    /// Sets the player's profile values that are written once (the name).
    /// </summary>
    public class CobraPlayerSetOnceEvent : CobraAbstractPlayerEvent
    {
        public CobraPlayerSetOnceEvent(string playerId) : base(playerId)
        {
        }

        public string name { get; set; }
    }
}
