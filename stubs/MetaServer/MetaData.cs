// Stand-in for the game's meta server, written from the game's calls: the contents of its data file
// (data.json beside it). Item ids are the game's AbilityType names, units its UnitType names, chests its
// ChestType names.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace MetaServer
{
    /// <summary>Everything the stand-in does not compute: the tables its answers are computed from.</summary>
    public class MetaData
    {
        public const string FileName = "data.json";

        /// <summary>The game version a login must report (SharedConfiguration.GameVersion).</summary>
        public int GameVersion { get; set; }
        public bool MaintenanceMode { get; set; }
        /// <summary>Shown once by the client after login; null for none.</summary>
        public string ClientMessage { get; set; }
        /// <summary>Content version told to a game server that starts; null: the game keeps its own data.</summary>
        public string ContentVersion { get; set; }
        public DedicatedServerData DedicatedServer { get; set; }
        /// <summary>The game rules told to a game server that starts, with its bots' parameters by unit type and arena.</summary>
        public Newtonsoft.Json.Linq.JObject ServerParams { get; set; }
        /// <summary>Seconds between a matchmake request and the Matchmake message on the player's channel.</summary>
        public float MatchmakeDelaySeconds { get; set; }
        public int SquadInviteTimeout { get; set; }
        /// <summary>Seconds without a poll of the realtime channel after which a player counts as offline.</summary>
        public int OnlineSeconds { get; set; }
        public string InviteFriendUrl { get; set; }

        public StartingProfileData StartingProfile { get; set; }
        /// <summary>Every item a player may own: its rarity and the arena that unlocks it.</summary>
        public List<ItemData> Items { get; set; }
        /// <summary>Every unit a player may play: the arena that unlocks it and its loadout by slot.</summary>
        public List<UnitData> Units { get; set; }
        /// <summary>Entry i: what going from level i+1 to i+2 costs; the last level is Upgrades.Count + 1.</summary>
        public List<UpgradeStep> Upgrades { get; set; }
        /// <summary>Entry i: the rank points that reach arena i+1.</summary>
        public List<int> Arenas { get; set; }

        public int ArmyChestSlots { get; set; }
        public int FreeChestMax { get; set; }
        public int FreeChestSeconds { get; set; }
        public int CrownChestMaxPoints { get; set; }
        /// <summary>Seconds of unlock time one gem skips.</summary>
        public int SecondsPerGem { get; set; }
        /// <summary>By ChestType name.</summary>
        public Dictionary<string, ChestKind> Chests { get; set; }
        /// <summary>The army chests won rounds give, in turn.</summary>
        public List<string> RoundChests { get; set; }
        public RoundRewardData RoundRewards { get; set; }

        public List<StorePackage> CoinsStore { get; set; }
        public List<StorePackage> ChestsStore { get; set; }
        public List<StorePackage> IapStore { get; set; }
        public List<StorePackage> SpecialOffers { get; set; }
        public int SpecialOffersRefreshSeconds { get; set; }
        /// <summary>A bought offer's price is multiplied by this.</summary>
        public float SpecialOfferPriceIncrease { get; set; }
        /// <summary>Sent as they are in the login reply (the game's PromotionalPopupData fields).</summary>
        public List<Newtonsoft.Json.Linq.JObject> PromotionalPopups { get; set; }

        /// <summary>Other players, for leaderboards and friends.</summary>
        public List<OtherPlayerData> Players { get; set; }

        public static MetaData Load(string path)
        {
            return JsonConvert.DeserializeObject<MetaData>(File.ReadAllText(path));
        }
    }

    public class DedicatedServerData
    {
        public string Address { get; set; }
        public int Port { get; set; }
        public string GameSessionId { get; set; }
        public int MaxPlayers { get; set; }
    }

    public class StartingProfileData
    {
        public int Cash { get; set; }
        public int Gems { get; set; }
        public int Rank { get; set; }
        public int TutorialGamePhase { get; set; }
        public int TutorialLobbyPhase { get; set; }
        /// <summary>Owned beyond the loadouts of the units the player starts with.</summary>
        public List<ItemState> Items { get; set; }
        /// <summary>ChestType names by army chest slot (null: empty).</summary>
        public List<string> ArmyChests { get; set; }
        public int FreeChests { get; set; }
        public List<string> Friends { get; set; }
        public List<string> FriendRequests { get; set; }
    }

    public class ItemData
    {
        public string Id { get; set; }
        public string Rarity { get; set; }
        public int Arena { get; set; }
    }

    public class UnitData
    {
        public string UnitType { get; set; }
        public int Arena { get; set; }
        public List<string> Abilities { get; set; }
    }

    public class UpgradeStep
    {
        public int Cash { get; set; }
        public int Amount { get; set; }
    }

    public class ChestKind
    {
        public int UnlockSeconds { get; set; }
        public int MinCoins { get; set; }
        public int MaxCoins { get; set; }
        public int Gems { get; set; }
        /// <summary>Copies of items the chest holds, dealt at random among the items the player's arena reaches.</summary>
        public int Cards { get; set; }
        /// <summary>Copies the chest always holds, by item id (may be null).</summary>
        public Dictionary<string, int> Items { get; set; }
        /// <summary>Of the cards, how many at least are of the rarity (0: none promised).</summary>
        public int EpicGuaranteed { get; set; }
        public int LegendaryGuaranteed { get; set; }
    }

    public class RoundRewardData
    {
        public int WinCash { get; set; }
        public int LoseCash { get; set; }
        public int WinRankPoints { get; set; }
        /// <summary>Taken from the win per place below the first.</summary>
        public int RankPointsPerPlace { get; set; }
        public int LoseRankPoints { get; set; }
        /// <summary>Crown points of an army player by place in a won round; the first place gets one in a lost one.</summary>
        public List<int> CrownPointsByPlace { get; set; }
    }

    public class StorePackage
    {
        public string Id { get; set; }
        public float Price { get; set; }
        /// <summary>"Coins" or "Gems" (internal packages).</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PriceType { get; set; }
        /// <summary>The app store's product id (IAP packages).</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ExternalCode { get; set; }
        public List<PackageContent> Items { get; set; }
    }

    public class PackageContent
    {
        /// <summary>"Coins", "Gems", "Chest" (Name: ChestType name) or "Item" (Name: item id).</summary>
        public string Type { get; set; }
        public string Name { get; set; }
        public int Amount { get; set; }
    }

    public class OtherPlayerData
    {
        public string PlayerId { get; set; }
        public string PublicId { get; set; }
        public string Name { get; set; }
        public int Rank { get; set; }
        /// <summary>Online, Offline or InSquad (in a game).</summary>
        public string Status { get; set; }
    }
}
