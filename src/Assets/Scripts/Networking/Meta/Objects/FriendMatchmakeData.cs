namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// Where to connect to join a friend's game session.
    /// </summary>
    public class FriendMatchmakeData
    {
        public string ServerUrl { get; set; }

        public int Port { get; set; }

        public string GameSessionId { get; set; }

        public string PlayerSessionId { get; set; }
    }
}
