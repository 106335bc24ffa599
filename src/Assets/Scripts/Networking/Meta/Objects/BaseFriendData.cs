namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// A row of the friends list.
    /// </summary>
    public class BaseFriendData
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public int Rank { get; set; }
    }
}
