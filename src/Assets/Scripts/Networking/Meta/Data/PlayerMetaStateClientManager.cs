namespace Assets.Scripts.Networking.Meta.Data
{
    /// <summary>
    /// Holds the local player's meta state on the client. Null until the state is created from
    /// the player's login data.
    /// </summary>
    public static class PlayerMetaStateClientManager
    {
        public static PlayerMetaStateManager ClientInstance { get; set; }
    }
}
