using System.Collections.Generic;

namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Tells the meta server that this game server started, with whether each spectator (by
    /// external session id) is in a squad.
    /// </summary>
    public class ServerStartedRequest
    {
        public string internalSessionId { get; set; }

        public Dictionary<string, bool> spectatorsInformation { get; set; }
    }
}
