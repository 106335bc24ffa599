namespace Assets.Scripts.Types
{
    /// <summary>
    /// Image shown for an ability.
    /// </summary>
    public enum AbilityImageType
    {
        BarrelFire
    }
}
