/*
 * A request body that adds two settable fields, IgnoreGl and a version string, to the session
 * token and friend id its base class takes.
 */
namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Joins a friend's game session.
    /// </summary>
    public class JoinFriendRequest : BaseFriendInteractionRequest
    {
        public bool IgnoreGl { get; set; }

        public string Version { get; set; }

        public JoinFriendRequest(string sessionToken, string friendId, bool ignoreGl, string version)
            : base(sessionToken, friendId)
        {
            IgnoreGl = ignoreGl;
            Version = version;
        }
    }
}
