namespace Assets.Scripts.Networking.Meta.Objects.Chests
{
    /// <summary>
    /// A chest opened by a purchase, with the items it unlocked.
    /// </summary>
    public class ClaimChestData
    {
        public ChestData ChestData { get; set; }

        public UnlockedItemData[] UnlockedItems { get; set; }
    }
}
