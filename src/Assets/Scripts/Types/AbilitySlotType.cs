namespace Assets.Scripts.Types
{
    /// <summary>
    /// Which ability container an ability index maps to (mirrors are matched by it).
    /// </summary>
    public enum AbilitySlotType
    {
        Main,
        Special
    }
}
