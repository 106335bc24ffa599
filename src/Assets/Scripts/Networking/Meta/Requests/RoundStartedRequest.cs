using System.Collections.Generic;

namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Tells the meta server which players play each side of the round that started.
    /// </summary>
    public class RoundStartedRequest
    {
        public List<string> monstersPlayerIds { get; set; }

        public List<string> armyPlayerIds { get; set; }

        public string gameSessionId { get; set; }
    }
}
