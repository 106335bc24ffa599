namespace Assets.Scripts.Server.WeightedRandom
{
    /// <summary>
    /// One entry of a weighted draw: a value and how heavily it counts against the others.
    /// </summary>
    public class WeightedChance<T>
    {
        public float Weight { get; private set; }
        public T Value { get; private set; }

        public WeightedChance(float weight, T value)
        {
            Weight = weight;
            Value = value;
        }
    }
}
