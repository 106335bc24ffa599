using Assets.Scripts.Networking.Meta.Types;
using Newtonsoft.Json;

namespace Assets.Scripts.Networking.Meta.Objects
{
    /// <summary>
    /// One player's round result from the meta server. The public fields are sent to the player's
    /// client in the order GeneratedNetworkCode writes them.
    /// </summary>
    public struct RoundOverPlayerResult
    {
        public string Id;
        public int CrownPoints;
        public bool ReceivedCrownChest;
        public bool ReceivedMonsterChest;
        public ChestType ChestType;
        public int RankPoints;
        public int TotalRankPoints;
        public int Arena;
        public int Gems;
        public int Cash;
        public ArenaUnlockData Unlocks;
        public int MaxRankPoints;
        public int NextCrownChest;
        public int NextMonsterChest;

        /// <summary>
        /// The stars shown at round end are the crown points earned.
        /// </summary>
        [JsonIgnore]
        public int StarPoints
        {
            get { return CrownPoints; }
        }
    }
}
