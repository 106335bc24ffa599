using Assets.Scripts.Analytics.Events.Base;

namespace Assets.Scripts.Analytics.Events
{
    /// <summary>
    /// The player joined a running round: at which time of it and in which game state.
    /// </summary>
    public class JoinRoundEvent : CobraAbstractPlayerEvent
    {
        public JoinRoundEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.JOIN_ROUND; } }

        public string TimeWhenJoinedRound { get; set; }
        public string GameState { get; set; }
    }

    /// <summary>
    /// The round started for the player, on the team named.
    /// </summary>
    public class StartRoundEvent : CobraAbstractPlayerEvent
    {
        public StartRoundEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.ROUND_START; } }

        public string Team { get; set; }
    }

    /// <summary>
    /// The player chose a unit: its loadout, what was new in it, and what else was available.
    /// </summary>
    public class ChooseUnitEvent : CobraAbstractPlayerEvent
    {
        public ChooseUnitEvent(string playerId) : base(playerId)
        {
        }

        public override string EventName { get { return AnalyticsEventNames.CHOOSE_UNIT; } }

        public string Team { get; set; }
        public string UnitType { get; set; }
        public bool ChangedWeapon { get; set; }
        public string MainAbilityType { get; set; }
        public bool MainAbilityNew { get; set; }
        public int MainAbilityLevel { get; set; }
        public string SecondaryAbilityType { get; set; }
        public bool SecondaryAbilityNew { get; set; }
        public int SecondaryAbilityLevel { get; set; }
        public bool IsAutoSelect { get; set; }
        public int NumPlayUnitType { get; set; }
        public string UnitsAvailable { get; set; }
        public string AbilitiesAvailable { get; set; }
    }
}
