namespace Assets.Scripts.Networking.Meta.Types
{
    /// <summary>
    /// Kind of external id a player logs in with.
    /// </summary>
    public enum IdType
    {
        UDID
    }
}
