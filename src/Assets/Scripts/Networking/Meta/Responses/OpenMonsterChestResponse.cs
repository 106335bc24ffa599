namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// A monster chest opened: wins left and the seconds until the next.
    /// </summary>
    public class OpenMonsterChestResponse : OpenChestResponse
    {
        public int Wins { get; set; }

        public int NextChest { get; set; }
    }
}
