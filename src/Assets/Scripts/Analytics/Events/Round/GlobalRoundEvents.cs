/*
 * Two analytics events a game server sends about its own round, one at the start and one at the
 * end. They derive from AbstractAnalyticsEvent directly rather than from a player event, so they
 * carry no player id. Instead, the base class fixes ServerId and RoundId at construction behind
 * private setters, and the subclasses add settable counts and results.
 */
using MideRel.Analytics;

namespace Assets.Scripts.Analytics.Events.Round
{
    /// <summary>
    /// A game server's round, told by the server itself.
    /// </summary>
    public abstract class BaseGlobalRoundEvent : AbstractAnalyticsEvent
    {
        protected BaseGlobalRoundEvent(string serverId, string roundId)
        {
            ServerId = serverId;
            RoundId = roundId;
        }

        public string ServerId { get; private set; }
        public string RoundId { get; private set; }
    }

    public class GlobalRoundStartEvent : BaseGlobalRoundEvent
    {
        public GlobalRoundStartEvent(string serverId, string roundId) : base(serverId, roundId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.SERVER_ROUND_START; } }

        /// <summary>
        /// The counts and ranks stay 0 unless the caller sets them.
        /// </summary>
        public int PlayersInRound { get; set; }
        public int BotsInRound { get; set; }
        public int ArmyRank { get; set; }
        public int MonsterRank { get; set; }
    }

    public class GlobalRoundEndEvent : BaseGlobalRoundEvent
    {
        public GlobalRoundEndEvent(string serverId, string roundId) : base(serverId, roundId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.SERVER_ROUND_END; } }

        public int PlayersEndRound { get; set; }
        public int BotsEndRound { get; set; }
        public int PlayersJoinedRoundAmount { get; set; }
        public int RoundDuration { get; set; }
        /// <summary>
        /// The winning team is a free string, not a team enum.
        /// </summary>
        public string WinningTeam { get; set; }
        /// <summary>
        /// Each player id stays null unless set.
        /// </summary>
        public string BestMonsterPlayerId { get; set; }
        public string FirstPlacePlayerId { get; set; }
        public string SecondPlacePlayerId { get; set; }
        public string ThirdPlacePlayerId { get; set; }
    }
}
