using Assets.Scripts.Social.Data.Types;

namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Invites a friend to a squad, or answers or cancels a squad invite.
    /// </summary>
    public class HandleSquadInviteRequest : BaseFriendInteractionRequest
    {
        public RealtimeSquadDataType Action { get; set; }

        public bool IgnoreGl { get; set; }

        public string Version { get; set; }

        public HandleSquadInviteRequest(string sessionToken, string friendId, RealtimeSquadDataType action, bool ignoreGl,
            string version) : base(sessionToken, friendId)
        {
            Action = action;
            IgnoreGl = ignoreGl;
            Version = version;
        }
    }
}
