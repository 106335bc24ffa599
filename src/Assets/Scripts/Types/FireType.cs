namespace Assets.Scripts.Types
{
    /// <summary>
    /// Fire buttons; the value is the ability slot index (Fire1 is slot 0).
    /// </summary>
    public enum FireType
    {
        Fire1 = 0,
        Fire2 = 1,
        Fire3 = 2
    }
}
