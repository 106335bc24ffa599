namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// A leaving player's rank points from the round and in total.
    /// </summary>
    public class PlayerLeftResponse : BaseResponse
    {
        public string PlayerId { get; set; }

        public int RankPoints { get; set; }

        public int TotalRankPoints { get; set; }
    }
}
