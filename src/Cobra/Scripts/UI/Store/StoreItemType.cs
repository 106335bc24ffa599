namespace Cobra.Scripts.UI.Store
{
    /// <summary>
    /// The kinds of store items, one store group each.
    /// </summary>
    public enum StoreItemType
    {
        None,
        Undefined,
        Ability,
        Chest,
        Coins,
        Gems
    }
}
