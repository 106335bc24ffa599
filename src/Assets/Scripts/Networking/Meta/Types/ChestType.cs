namespace Assets.Scripts.Networking.Meta.Types
{
    /// <summary>
    /// Chest kinds. None (0) is an empty army chest slot. Sent as int to the meta server and as Int32
    /// between game server and clients.
    /// </summary>
    public enum ChestType
    {
        None = 0,
        Basic = 1,
        Common = 2,
        Rare = 3,
        Epic = 4,
        Legendary = 5,
        Free = 6,
        Crown = 7,
        Monster = 8,
        Tutorial = 9,
        Unknown = 10
    }
}
