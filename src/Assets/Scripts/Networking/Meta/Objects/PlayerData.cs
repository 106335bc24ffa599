namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// A player's currencies, rank points and arena as the meta server reports them.
    /// </summary>
    public class PlayerData
    {
        public int Cash { get; set; }

        public int Gems { get; set; }

        public int Rank { get; set; }

        public int Arena { get; set; }
    }
}
