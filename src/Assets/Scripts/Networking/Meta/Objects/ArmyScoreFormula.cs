namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// Weights of an army unit's score.
    /// </summary>
    public class ArmyScoreFormula
    {
        public float DamageParam { get; set; }

        public float AbsorbedDamageParam { get; set; }

        public float FreezeAmountParam { get; set; }

        public float MonsterStunTimeParam { get; set; }

        public float SupportTimeParam { get; set; }
    }
}
