namespace Assets.Scripts.Networking.Meta.Objects.Chests
{
    /// <summary>
    /// Free chests available now.
    /// </summary>
    public class FreeChestData : BaseChestData
    {
        public int Amount { get; set; }
    }
}
