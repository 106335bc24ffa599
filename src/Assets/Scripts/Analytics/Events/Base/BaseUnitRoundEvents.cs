namespace Assets.Scripts.Analytics.Events.Base
{
    /// <summary>
    /// A player's unit in a round: its loadout and what it earned and scored.
    /// </summary>
    public abstract class BaseUnitRoundEvent : CobraAbstractPlayerEvent
    {
        protected BaseUnitRoundEvent(string playerId) : base(playerId)
        {
        }

        public string Team { get; set; }
        public string UnitType { get; set; }
        public int UnitDuration { get; set; }
        public int NoInputDuration { get; set; }
        public string MainAbilityType { get; set; }
        public int MainAbilityLevel { get; set; }
        public float MainAbilityScore { get; set; }
        public string SecondaryAbilityType { get; set; }
        public int SecondaryAbilityLevel { get; set; }
        public float SecondaryAbilityScore { get; set; }
        public int CoinsEarned { get; set; }
        public int GemsEarned { get; set; }
        public float UnitScore { get; set; }
    }

    /// <summary>
    /// A player's results when the round ends.
    /// </summary>
    public abstract class BaseEndRoundEvent : BaseUnitRoundEvent
    {
        protected BaseEndRoundEvent(string playerId) : base(playerId)
        {
        }

        public int TotalCoinsEarned { get; set; }
        public int TotalGemsEarned { get; set; }
        public int TotalStarsEarned { get; set; }
        public int TotalRankEarned { get; set; }
        public int RoundRank { get; set; }
        public int RoundScore { get; set; }
        public int TotalDamage { get; set; }
    }

    /// <summary>
    /// A player who leaves before the round ends: what the session gave them so far.
    /// </summary>
    public abstract class BaseExitRoundEvent : BaseUnitRoundEvent
    {
        protected BaseExitRoundEvent(string playerId) : base(playerId)
        {
        }

        public bool IsKicked { get; set; }
        public int PlayersInRound { get; set; }
        public int BotsInRound { get; set; }
        public int TotalCoinsEarned { get; set; }
        public int TotalGemsEarned { get; set; }
        public int RoundScore { get; set; }
        public int RoundPlayTime { get; set; }
        public int TotalDamage { get; set; }
        public int TotalRankEarned { get; set; }
    }
}
