namespace Assets.Scripts.Types
{
    /// <summary>
    /// Which side spawns a level design element.
    /// </summary>
    public enum SpawnAuthorityType
    {
        ClientOnly,
        ServerOnly,
        ServerAndClient
    }
}
