namespace Assets.Scripts.Types
{
    /// <summary>
    /// Slot of an equipped ability, cast to byte to index UnitEquippedItems.
    /// </summary>
    public enum EquippedItemsIndex : byte
    {
        Main = 0,
        Special = 1
    }
}
