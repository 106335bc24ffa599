/*
 * Three analytics events about a monster player: the end of the round, leaving the round early,
 * and the monster unit's death. Each passes the player id to a different base (end-round,
 * exit-round or unit-round) and returns its own name from AnalyticsEventNames. All three carry the
 * same six fields, whose names match MonsterUnitRoundData's counters. The fields are declared
 * separately in each class, so a field added to one class does not appear in the others.
 */
using Assets.Scripts.Analytics.Events.Base;

namespace Assets.Scripts.Analytics.Events.Round
{
    /// <summary>
    /// A monster player's results at the end of the round: kills by ability, units stepped on, buildings, distance.
    /// </summary>
    public class MonsterEndRoundEvent : BaseEndRoundEvent
    {
        public MonsterEndRoundEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.MONSTER_ROUND_END; } }

        /// <summary>
        /// There are three kill fields, one per ability slot (default, main and secondary), and the
        /// caller sets each one separately.
        /// </summary>
        public int DefaultAbilityKillingAmount { get; set; }
        public int MainAbilityKillingAmount { get; set; }
        public int SecondaryAbilityKillingAmount { get; set; }
        public int SteppedOnKillingAmount { get; set; }
        public int BuildingsDestroyed { get; set; }
        /// <summary>
        /// This is the only float field; the counts above are ints.
        /// </summary>
        public float DistanceTraveled { get; set; }
    }

    /// <summary>
    /// A monster player who left the round early.
    /// </summary>
    public class MonsterExitRoundEvent : BaseExitRoundEvent
    {
        public MonsterExitRoundEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.MONSTER_EXIT_ROUND; } }

        public int DefaultAbilityKillingAmount { get; set; }
        public int MainAbilityKillingAmount { get; set; }
        public int SecondaryAbilityKillingAmount { get; set; }
        public int SteppedOnKillingAmount { get; set; }
        public int BuildingsDestroyed { get; set; }
        public float DistanceTraveled { get; set; }
    }

    /// <summary>
    /// A monster's death.
    /// </summary>
    public class MonsterUnitDiedEvent : BaseUnitRoundEvent
    {
        public MonsterUnitDiedEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.MONSTER_DIED; } }

        public int DefaultAbilityKillingAmount { get; set; }
        public int MainAbilityKillingAmount { get; set; }
        public int SecondaryAbilityKillingAmount { get; set; }
        public int SteppedOnKillingAmount { get; set; }
        public int BuildingsDestroyed { get; set; }
        public float DistanceTraveled { get; set; }
    }
}
