using System.Collections.Generic;
using Assets.Scripts.Networking.Meta.Objects;

namespace Assets.Scripts.Networking.Meta.Responses
{
    /// <summary>
    /// Each player's mutation points and round results at round over.
    /// </summary>
    public class RoundOverResponse : BaseResponse
    {
        public Dictionary<string, int> PlayersNewMutationPointState { get; set; }

        public RoundOverPlayerResult[] PlayersData { get; set; }
    }
}
