namespace Assets.Scripts.Types
{
    /// <summary>
    /// Armory preview container of an ability model.
    /// </summary>
    public enum ContainerType
    {
        MainAbility,
        SpecialAbility
    }
}
