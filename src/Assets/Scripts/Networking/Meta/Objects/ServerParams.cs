using System.Collections.Generic;

namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// Game rules the meta server gives a game server when it starts.
    /// </summary>
    public class ServerParams
    {
        public int RoundTime { get; set; }

        public int UnitSelectionTime { get; set; }

        public int RoundOverTime { get; set; }

        public int PlayerRespawnTime { get; set; }

        public int MaxPlayerSessionsPerGameSession { get; set; }

        public int MaxMonstersPerGameSession { get; set; }

        public string MonsterLifeFormula { get; set; }

        public bool DeductRespawnTimePerObjectiveDestroyed { get; set; }

        public Dictionary<string, BotParameters[]> BotParameters { get; set; }

        public ArmyScoreFormula ArmyScoreFormula { get; set; }

        public MonsterScoreFormula MonsterScoreFormula { get; set; }

        /// <summary>
        /// Used where the meta server gave no parameters or left parts out: every score weight is 1 (the
        /// score is the raw amount) and there are no bot parameters, so bots fall back to level 1.
        /// </summary>
        public static readonly ServerParams Fallback = new ServerParams
        {
            BotParameters = new Dictionary<string, BotParameters[]>(),
            ArmyScoreFormula = new ArmyScoreFormula
            {
                DamageParam = 1f,
                AbsorbedDamageParam = 1f,
                FreezeAmountParam = 1f,
                MonsterStunTimeParam = 1f,
                SupportTimeParam = 1f
            },
            MonsterScoreFormula = new MonsterScoreFormula
            {
                BuildingsDestroyedParam = 1f,
                UnitsDestroyedParam = 1f,
                DistanceTraveledParam = 1f
            }
        };
    }
}
