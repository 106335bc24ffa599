using System.Collections.Generic;

namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// Each player's mutation points at round start, by player id.
    /// </summary>
    public class RoundStartedResponse : BaseResponse
    {
        public Dictionary<string, int> PlayersNewMutationPointState { get; set; }
    }
}
