using Assets.Scripts.Social.Data.Types;

namespace Assets.Scripts.Social.Data
{
    /// <summary>
    /// A squad invite, or an answer to one, from the player named here; Timeout is the invite's time to answer in
    /// seconds.
    /// </summary>
    public class RealtimeSquadData
    {
        public RealtimeSquadDataType Reason { get; set; }

        public string Name { get; set; }

        public string PublicId { get; set; }

        public int Timeout { get; set; }
    }
}
