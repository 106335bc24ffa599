namespace Assets.Scripts.AI.Behaviors
{
    /// <summary>
    /// A unit a bot has seen, and how far from the bot it was when seen.
    /// </summary>
    public class UnitData
    {
        public float Distance { get; private set; }
        public Damageable Unit { get; private set; }

        public UnitData(float distance, Damageable unit)
        {
            Distance = distance;
            Unit = unit;
        }
    }
}
