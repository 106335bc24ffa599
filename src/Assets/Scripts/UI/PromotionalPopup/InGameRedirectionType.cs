namespace Assets.Scripts.UI.PromotionalPopup
{
    /// <summary>
    /// The screen an in-game redirecting promotional popup leads to.
    /// </summary>
    public enum InGameRedirectionType
    {
        ArmyArmory,
        MonsterArmory,
        CoinStore,
        GemsStore,
        SpecialOffersStore,
        Leaderboards,
        Settings
    }
}
