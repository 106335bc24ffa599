namespace Assets.Scripts.Types
{
    /// <summary>
    /// How an ability's state is synced to remote clients.
    /// </summary>
    public enum AbilitySyncType
    {
        NoSync,
        RegularSync,
        ImportantSync,
        StartEndSync
    }
}
