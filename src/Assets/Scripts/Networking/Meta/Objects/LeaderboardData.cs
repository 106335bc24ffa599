namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// A leaderboard: its top players and the players ranked just above and below the player.
    /// </summary>
    public class LeaderboardData
    {
        public PublicPlayerData[] Players { get; set; }

        public PublicPlayerData[] TopRelativePlayers { get; set; }

        public PublicPlayerData[] BottomRelativePlayers { get; set; }
    }
}
