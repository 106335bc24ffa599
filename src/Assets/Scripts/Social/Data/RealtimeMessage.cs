using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Social.Data.Types;

namespace Assets.Scripts.Social.Data
{
    /// <summary>
    /// A message pushed on the player's realtime channel; the part that its type names is filled.
    /// </summary>
    public class RealtimeMessage
    {
        public RealtimeMessageType Type { get; set; }

        public RealtimeSquadData SquadMessage { get; set; }

        public RealtimeError Error { get; set; }

        public FriendMatchmakeData Matchmake { get; set; }
    }
}
