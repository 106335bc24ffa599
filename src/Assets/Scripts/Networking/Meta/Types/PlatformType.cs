namespace Assets.Scripts.Networking.Meta.Types
{
    /// <summary>
    /// Platform reported at login and with store transactions.
    /// </summary>
    public enum PlatformType
    {
        Android
    }
}
