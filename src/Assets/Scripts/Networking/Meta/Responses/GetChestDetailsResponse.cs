namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// What a chest kind may hold.
    /// </summary>
    public class GetChestDetailsResponse : BaseResponse
    {
        public string CoinsRange { get; set; }

        public int CardsRange { get; set; }

        public int EpicGuaranteed { get; set; }

        public int LegendaryGuaranteed { get; set; }
    }
}
