namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// What other players see of a player (leaderboards).
    /// </summary>
    public class PublicPlayerData
    {
        public string Name { get; set; }

        public string PublicId { get; set; }

        public int Rank { get; set; }

        public int Arena { get; set; }
    }
}
