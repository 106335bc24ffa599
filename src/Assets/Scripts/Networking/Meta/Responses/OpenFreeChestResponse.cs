namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// A free chest opened: free chests left and the seconds until the next.
    /// </summary>
    public class OpenFreeChestResponse : OpenChestResponse
    {
        public int FreeChests { get; set; }

        public int TimeUntilNextFreeChest { get; set; }
    }
}
