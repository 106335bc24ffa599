using MideRel.Analytics;

namespace Assets.Scripts.Analytics.Events.Base
{
    /// <summary>
    /// An event of one player: who, in which session, and the player's standing and balances when it was logged.
    /// </summary>
    public abstract class CobraAbstractPlayerEvent : AbstractAnalyticsEvent
    {
        protected CobraAbstractPlayerEvent(string playerId)
        {
            PlayerId = playerId;
        }

        public string PlayerId { get; private set; }
        public string SessionID { get; set; }
        public string ApplicationPlatform { get; set; }
        public string Version { get; set; }
        public int PlayerRank { get; set; }
        public int CurrentArena { get; set; }
        public int CoinsBalance { get; set; }
        public int GemsBalance { get; set; }
    }
}
