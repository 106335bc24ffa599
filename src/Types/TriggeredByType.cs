namespace Types
{
    /// <summary>
    /// What started a purchase or a store visit, reported by name.
    /// </summary>
    public enum TriggeredByType
    {
        Store,
        PromotionalPopup
    }
}
