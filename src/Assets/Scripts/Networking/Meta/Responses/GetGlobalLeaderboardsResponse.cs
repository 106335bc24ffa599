using Assets.Scripts.Networking.Meta.Objects;

namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// The global leaderboard and the player's place in it.
    /// </summary>
    public class GetGlobalLeaderboardsResponse : BaseResponse
    {
        public LeaderboardData Leaderboard { get; set; }

        public int PlayerPosition { get; set; }
    }
}
