namespace Assets.Scripts.Types
{
    /// <summary>
    /// Shape of an ability's range cast.
    /// </summary>
    public enum PhysicsCastType
    {
        Rectangle,
        Cone,
        Sphere
    }
}
