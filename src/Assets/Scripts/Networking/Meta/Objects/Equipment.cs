namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// One equipped item of a unit as the meta server stores it: item id and slot.
    /// </summary>
    public class Equipment
    {
        public string ItemId { get; set; }

        public int SlotIndex { get; set; }

        public Equipment(string itemId, int slotIndex)
        {
            ItemId = itemId;
            SlotIndex = slotIndex;
        }
    }
}
