namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// Weights of a monster's score.
    /// </summary>
    public class MonsterScoreFormula
    {
        public float BuildingsDestroyedParam { get; set; }

        public float UnitsDestroyedParam { get; set; }

        public float DistanceTraveledParam { get; set; }
    }
}
