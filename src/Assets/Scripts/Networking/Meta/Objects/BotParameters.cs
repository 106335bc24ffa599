namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// How a bot of one unit type plays in one arena.
    /// </summary>
    public class BotParameters
    {
        public float Reaction { get; set; }

        public int AbilityLevels { get; set; }
    }
}
