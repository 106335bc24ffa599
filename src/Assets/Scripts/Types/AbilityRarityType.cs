namespace Assets.Scripts.Types
{
    /// <summary>
    /// Rarity of an ability, as the ability metadata gives it.
    /// </summary>
    public enum AbilityRarityType
    {
        Common,
        Rare,
        Legendary
    }
}
