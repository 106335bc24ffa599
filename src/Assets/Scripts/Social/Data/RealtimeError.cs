using Assets.Scripts.Social.Data.Types;

namespace Assets.Scripts.Social.Data
{
    /// <summary>
    /// An error the realtime channel reports.
    /// </summary>
    public class RealtimeError
    {
        public RealtimeErrorType Reason { get; set; }
    }
}
