namespace Assets.Scripts.AI.Prediction
{
    /// <summary>
    /// Where a unit is heading and how fast it moves.
    /// </summary>
    public class PredictionPack
    {
        public PredictionPack(PredictionSeeker seeker, Speedometer speedometer)
        {
            Seeker = seeker;
            Speedometer = speedometer;
        }

        public PredictionSeeker Seeker { get; private set; }

        public Speedometer Speedometer { get; private set; }
    }
}
