namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// A player's place in the round, reported to the meta server at round over.
    /// </summary>
    public class RoundEndPlayerData
    {
        public string Id { get; set; }

        public int RoundRank { get; set; }
    }
}
