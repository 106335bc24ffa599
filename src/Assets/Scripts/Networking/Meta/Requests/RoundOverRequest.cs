using System.Collections.Generic;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;

namespace Assets.Scripts.Networking.Meta.Requests
{
    /// <summary>
    /// Tells the meta server who won the round and where each player placed.
    /// </summary>
    public class RoundOverRequest
    {
        public UnitMetaType winner { get; set; }

        public List<RoundEndPlayerData> playersData { get; set; }

        public string gameSessionId { get; set; }
    }
}
