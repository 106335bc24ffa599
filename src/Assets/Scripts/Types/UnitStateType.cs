namespace Assets.Scripts.Types
{
    /// <summary>
    /// Unit states synced in UnitState as Int32.
    /// </summary>
    public enum UnitStateType
    {
        Airborne,
        Shielded,
        ShieldedBy,
        Stunned
    }
}
