using Assets.Scripts.Analytics.Events.Base;

namespace Assets.Scripts.Analytics.Events.Round
{
    /// <summary>
    /// An army player's results at the end of the round.
    /// </summary>
    public class ArmyEndRoundEvent : BaseEndRoundEvent
    {
        public ArmyEndRoundEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.ARMY_ROUND_END; } }

        public float MainAbilityDamageDone { get; set; }
        public float SecondaryAbilityDamageDone { get; set; }
    }

    /// <summary>
    /// An army player who left the round early.
    /// </summary>
    public class ArmyExitRoundEvent : BaseExitRoundEvent
    {
        public ArmyExitRoundEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.ARMY_EXIT_ROUND; } }

        public float MainAbilityDamageDone { get; set; }
        public float SecondaryAbilityDamageDone { get; set; }
    }

    /// <summary>
    /// An army unit's death: who killed it, with what, or whether it was its own doing.
    /// </summary>
    public class ArmyUnitDiedEvent : BaseUnitRoundEvent
    {
        public ArmyUnitDiedEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.UNIT_DIED; } }

        public float MainAbilityDamageDone { get; set; }
        public float SecondaryAbilityDamageDone { get; set; }
        public bool IsSuicide { get; set; }
        public string KillerPlayerId { get; set; }
        public string KillerUnitType { get; set; }
        public string KillingAbility { get; set; }
    }

    /// <summary>
    /// An army unit getting into a vehicle or turret, with both healths at that moment.
    /// </summary>
    public class EnterMountableUnitEvent : BaseUnitRoundEvent
    {
        public EnterMountableUnitEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.ENTER_MOUNTABLE_UNIT; } }

        public float MainAbilityDamageDone { get; set; }
        public float SecondaryAbilityDamageDone { get; set; }
        public float UnitHealthPercentage { get; set; }
        public float MountableUnitHealthPercentage { get; set; }
    }

    /// <summary>
    /// An army unit leaving a vehicle or turret, with the vehicle's health at that moment.
    /// </summary>
    public class ExitMountableUnitEvent : BaseUnitRoundEvent
    {
        public ExitMountableUnitEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.EXIT_MOUNTABLE_UNIT; } }

        public float MainAbilityDamageDone { get; set; }
        public float SecondaryAbilityDamageDone { get; set; }
        public float MountableUnitHealthPercentage { get; set; }
    }
}
