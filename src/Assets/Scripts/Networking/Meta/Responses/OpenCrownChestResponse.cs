namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// A crown chest opened: crown points left and the seconds until the next.
    /// </summary>
    public class OpenCrownChestResponse : OpenChestResponse
    {
        public int Points { get; set; }

        public int NextChest { get; set; }
    }
}
