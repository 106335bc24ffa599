namespace Assets.Scripts.Networking.Meta.Objects.Chests
{
    /// <summary>
    /// A daily chest; NextChest is the seconds until the next one is ready.
    /// </summary>
    public class BaseChestData
    {
        public int NextChest { get; set; }
    }
}
