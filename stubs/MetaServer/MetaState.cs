// Stand-in for the game's meta server, written from the game's calls: its in-memory state (players by device,
// sessions, game sessions, open transactions, squad invites, realtime channels) and the rules computed on it.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MetaServer
{
    public class ItemState
    {
        public string Id { get; set; }
        public int Level { get; set; }
        public int Amount { get; set; }
    }

    public class ArmyChestSlot
    {
        public string ChestType { get; set; }
        public int Arena { get; set; }
        /// <summary>Set when its unlock started.</summary>
        public DateTime? UnlockEnd { get; set; }
    }

    /// <summary>What reaching an arena unlocked, told at the next login.</summary>
    public class ArenaUnlock
    {
        public int NewArena { get; set; }
        public List<string> Roles { get; set; }
        public List<string> Items { get; set; }
    }

    public class Player
    {
        public string PlayerId { get; set; }
        public string PublicId { get; set; }
        public string ExternalId { get; set; }
        public string Name { get; set; }
        /// <summary>Null for a player who logs in; for the data file's players, their fixed presence.</summary>
        public string FixedStatus { get; set; }

        public int Cash { get; set; }
        public int Gems { get; set; }
        public int Rank { get; set; }
        public int TutorialGamePhase { get; set; }
        public int TutorialLobbyPhase { get; set; }
        public List<ItemState> Items { get; set; } = new List<ItemState>();
        /// <summary>UnitType name -> item id by slot ("None" for an empty slot).</summary>
        public Dictionary<string, List<string>> Equipped { get; set; } = new Dictionary<string, List<string>>();
        public ArmyChestSlot[] ArmyChests { get; set; } = new ArmyChestSlot[0];
        public int FreeChests { get; set; }
        public DateTime NextFreeChest { get; set; }
        public int CrownPoints { get; set; }
        public int MonsterWins { get; set; }
        public int RoundWins { get; set; }
        public Dictionary<string, float> OfferPrices { get; set; } = new Dictionary<string, float>();
        public DateTime OffersRefreshAt { get; set; }
        public List<ArenaUnlock> PendingUnlocks { get; set; } = new List<ArenaUnlock>();
        public DateTime LastLogin { get; set; }
        public int LastRoundRankPoints { get; set; }

        /// <summary>Public ids.</summary>
        public HashSet<string> Friends { get; set; } = new HashSet<string>();
        public HashSet<string> FriendRequests { get; set; } = new HashSet<string>();
        /// <summary>Public ids whose request was ignored or who were blocked: never listed again.</summary>
        public HashSet<string> Dismissed { get; set; } = new HashSet<string>();

        /// <summary>The game session the player was last sent to (null: in the lobby since the last login).</summary>
        public string GameSessionId { get; set; }
        public DateTime LastPoll { get; set; }
    }

    public class GameSession
    {
        public string Id { get; set; }
        /// <summary>PlayerId (or bot key) -> mutation points.</summary>
        public Dictionary<string, int> MutationPoints { get; set; } = new Dictionary<string, int>();
        public HashSet<string> Monsters { get; set; } = new HashSet<string>();
        public HashSet<string> Army { get; set; } = new HashSet<string>();
        public HashSet<string> Players { get; set; } = new HashSet<string>();
    }

    public class SquadInvite
    {
        public string From { get; set; }
        public string To { get; set; }
        public DateTime Expires { get; set; }
    }

    public class Transaction
    {
        public string TransactionId { get; set; }
        public string PlayerId { get; set; }
        public string InternalCode { get; set; }
        public string State { get; set; }
    }

    /// <summary>The stand-in's whole state; every request handles it under its lock.</summary>
    public class MetaState
    {
        private readonly Random _random = new Random(18);
        private int _nextPlayer;

        public MetaState(MetaData data)
        {
            Data = data;
            MaintenanceMode = data.MaintenanceMode;
            foreach (var other in data.Players ?? new List<OtherPlayerData>())
            {
                var player = NewPlayer(other.PlayerId, other.PublicId, null);
                player.Name = other.Name;
                player.Rank = other.Rank;
                player.FixedStatus = other.Status;
                player.TutorialGamePhase = player.TutorialLobbyPhase = 5;
            }
        }

        public MetaData Data { get; }
        /// <summary>Where the stand-in serves its files; the data file's relative addresses are under it.</summary>
        public string ResourcesUrl { get; set; }
        /// <summary>get_preloader_data's answer; tests may flip it.</summary>
        public bool MaintenanceMode { get; set; }
        public Func<DateTime> Now { get; set; } = () => DateTime.UtcNow;

        public Dictionary<string, Player> PlayersById { get; } = new Dictionary<string, Player>();
        public Dictionary<string, string> PlayerIdByExternalId { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> PlayerIdBySessionToken { get; } = new Dictionary<string, string>();
        /// <summary>Player session id (handed out with a game server's address) -> PlayerId.</summary>
        public Dictionary<string, string> PlayerIdByPlayerSession { get; } = new Dictionary<string, string>();
        public Dictionary<string, GameSession> GameSessions { get; } = new Dictionary<string, GameSession>();
        public Dictionary<string, Transaction> Transactions { get; } = new Dictionary<string, Transaction>();
        public List<SquadInvite> SquadInvites { get; } = new List<SquadInvite>();
        public RealtimeChannels Realtime { get; } = new RealtimeChannels();

        public Player PlayerBySession(string token)
        {
            string playerId;
            return token != null && PlayerIdBySessionToken.TryGetValue(token, out playerId) ? PlayersById[playerId] : null;
        }

        public Player PlayerByPublicId(string publicId)
        {
            return PlayersById.Values.FirstOrDefault(player => player.PublicId == publicId);
        }

        public Player NewPlayer(string playerId, string publicId, string externalId)
        {
            _nextPlayer++;
            var start = Data.StartingProfile;
            var player = new Player
            {
                PlayerId = playerId ?? Guid.NewGuid().ToString("N"),
                PublicId = publicId ?? string.Format("{0:X4}{1:D4}", _random.Next(0x1000, 0xFFFF), _nextPlayer),
                ExternalId = externalId,
                Name = string.Empty,
                Cash = start.Cash,
                Gems = start.Gems,
                Rank = start.Rank,
                TutorialGamePhase = start.TutorialGamePhase,
                TutorialLobbyPhase = start.TutorialLobbyPhase,
                ArmyChests = Enumerable.Range(0, Data.ArmyChestSlots).Select(index =>
                    new ArmyChestSlot { ChestType = start.ArmyChests != null && index < start.ArmyChests.Count ? start.ArmyChests[index] : null, Arena = 1 }).ToArray(),
                FreeChests = start.FreeChests,
                NextFreeChest = Now().AddSeconds(Data.FreeChestSeconds),
                Friends = new HashSet<string>(start.Friends ?? new List<string>()),
                FriendRequests = new HashSet<string>(start.FriendRequests ?? new List<string>())
            };
            foreach (var unit in Data.Units.Where(unit => unit.Arena <= Arena(player)))
            {
                UnlockUnit(player, unit);
            }
            foreach (var item in start.Items ?? new List<ItemState>())
            {
                AddItem(player, item.Id, item.Amount, item.Level);
            }
            PlayersById[player.PlayerId] = player;
            if (externalId != null)
            {
                PlayerIdByExternalId[externalId] = player.PlayerId;
            }
            return player;
        }

        /// <summary>The unit's loadout becomes the player's: its items owned (level 1) and equipped.</summary>
        private void UnlockUnit(Player player, UnitData unit)
        {
            player.Equipped[unit.UnitType] = unit.Abilities.ToList();
            foreach (var ability in unit.Abilities.Where(ability => ability != "None" && ability != "Empty"))
            {
                AddItem(player, ability, 0, 1);
            }
        }

        /// <summary>Adds copies to an owned item, or makes it owned at the level given.</summary>
        public ItemState AddItem(Player player, string id, int amount, int level = 1)
        {
            var item = player.Items.FirstOrDefault(owned => owned.Id == id);
            if (item == null)
            {
                item = new ItemState { Id = id, Level = level, Amount = 0 };
                player.Items.Add(item);
            }
            item.Amount += amount;
            return item;
        }

        /// <summary>A relative address of the data file made absolute under ResourcesUrl.</summary>
        public string Resource(string address)
        {
            return string.IsNullOrEmpty(address) || address.Contains("://") ? address : ResourcesUrl + address;
        }

        // ---- ranks and arenas

        public int Arena(Player player)
        {
            return Math.Max(1, Data.Arenas.Count(points => player.Rank >= points));
        }

        /// <summary>The rank points of the player's next arena (the current one's at the last arena).</summary>
        public int MaxRankPoints(Player player)
        {
            var arena = Arena(player);
            return arena < Data.Arenas.Count ? Data.Arenas[arena] : Data.Arenas[Data.Arenas.Count - 1];
        }

        public int PrevMaxRankPoints(Player player)
        {
            return Data.Arenas[Arena(player) - 1];
        }

        // ---- items

        /// <summary>What the next level costs; null at the last level.</summary>
        public UpgradeStep NextUpgrade(int level)
        {
            return level >= 1 && level <= Data.Upgrades.Count ? Data.Upgrades[level - 1] : null;
        }

        public JObject ArmoryItem(ItemState item)
        {
            var next = NextUpgrade(item.Level);
            return JObject.FromObject(new { item.Id, item.Level, item.Amount, UpgradeData = next, IsMaxLevel = next == null });
        }

        public JArray ArmoryItems(Player player)
        {
            return new JArray(player.Items.Select(ArmoryItem));
        }

        /// <summary>Items of the table the player's arena reaches and the player does not own.</summary>
        public IEnumerable<ItemData> UnlockedNotOwned(Player player)
        {
            return Data.Items.Where(item => item.Arena <= Arena(player) && player.Items.All(owned => owned.Id != item.Id));
        }

        public JObject PlayerData(Player player)
        {
            return JObject.FromObject(new { player.Cash, player.Gems, player.Rank, Arena = Arena(player) });
        }

        // ---- chests

        public ChestKind Chest(string chestType)
        {
            ChestKind kind;
            return chestType != null && Data.Chests.TryGetValue(chestType, out kind) ? kind : null;
        }

        /// <summary>Seconds until an army chest opens: what is left of a started unlock, else its whole duration.</summary>
        public int SecondsLeft(ArmyChestSlot slot)
        {
            if (slot.UnlockEnd.HasValue)
            {
                return Math.Max(0, (int)Math.Ceiling((slot.UnlockEnd.Value - Now()).TotalSeconds));
            }
            return Chest(slot.ChestType).UnlockSeconds;
        }

        public int GemsToOpen(ArmyChestSlot slot)
        {
            return slot.ChestType == "Tutorial" ? 0 : (int)Math.Ceiling(SecondsLeft(slot) / (double)Data.SecondsPerGem);
        }

        public JArray ArmyChests(Player player)
        {
            var chests = new JArray();
            for (var index = 0; index < player.ArmyChests.Length; index++)
            {
                var slot = player.ArmyChests[index];
                if (slot.ChestType != null)
                {
                    chests.Add(JObject.FromObject(new
                    {
                        Index = index, slot.ChestType, slot.Arena, IsActive = slot.UnlockEnd.HasValue,
                        OpenEndTime = SecondsLeft(slot), Gems = GemsToOpen(slot)
                    }));
                }
            }
            return chests;
        }

        /// <summary>Free chests come back one at a time, up to the most that wait.</summary>
        public void RefillFreeChests(Player player)
        {
            while (player.FreeChests < Data.FreeChestMax && Now() >= player.NextFreeChest)
            {
                player.FreeChests++;
                player.NextFreeChest = player.NextFreeChest.AddSeconds(Data.FreeChestSeconds);
            }
            if (player.FreeChests >= Data.FreeChestMax)
            {
                // The timer runs only while a chest is missing.
                player.NextFreeChest = Now().AddSeconds(Data.FreeChestSeconds);
            }
        }

        public JObject FreeChest(Player player)
        {
            RefillFreeChests(player);
            var next = player.FreeChests >= Data.FreeChestMax ? 0 : (int)Math.Ceiling((player.NextFreeChest - Now()).TotalSeconds);
            return JObject.FromObject(new { Amount = player.FreeChests, NextChest = next });
        }

        public JObject CrownChest(Player player)
        {
            return JObject.FromObject(new { Points = player.CrownPoints, NextChest = 0 });
        }

        public JObject MonsterChest(Player player)
        {
            return JObject.FromObject(new { Wins = player.MonsterWins, NextChest = 0 });
        }

        /// <summary>
        /// Opens a chest for the player: coins and gems are added, the cards are dealt among the items the
        /// player's arena reaches (the promised rarities first). Returns the reply's ChestData and UnlockedItems.
        /// </summary>
        public JObject OpenChest(Player player, string chestType)
        {
            var kind = Chest(chestType) ?? new ChestKind();
            var coins = kind.MaxCoins > kind.MinCoins ? _random.Next(kind.MinCoins, kind.MaxCoins + 1) : kind.MinCoins;
            player.Cash += coins;
            player.Gems += kind.Gems;
            var reachable = Data.Items.Where(item => item.Arena <= Arena(player)).ToList();
            var cards = new Dictionary<string, int>(kind.Items ?? new Dictionary<string, int>());
            void Deal(IList<ItemData> from, int count)
            {
                for (var card = 0; card < count && from.Count > 0; card++)
                {
                    var id = from[_random.Next(from.Count)].Id;
                    cards[id] = (cards.TryGetValue(id, out var had) ? had : 0) + 1;
                }
            }
            var legendary = reachable.Where(item => item.Rarity == "Legendary").ToList();
            var epic = reachable.Where(item => item.Rarity == "Rare" || item.Rarity == "Epic").ToList();
            var legendaryCount = legendary.Count > 0 ? kind.LegendaryGuaranteed : 0;
            var epicCount = epic.Count > 0 ? kind.EpicGuaranteed : 0;
            Deal(legendary, legendaryCount);
            Deal(epic, epicCount);
            Deal(reachable, kind.Cards - legendaryCount - epicCount);
            var unlocked = new JArray();
            foreach (var card in cards)
            {
                var owned = player.Items.Any(item => item.Id == card.Key);
                AddItem(player, card.Key, card.Value);
                if (!owned)
                {
                    unlocked.Add(JObject.FromObject(new { Id = card.Key, UpgradeData = NextUpgrade(1) }));
                }
            }
            return new JObject
            {
                ["ChestData"] = JObject.FromObject(new { Type = chestType, Coins = coins, kind.Gems, Items = cards }),
                ["UnlockedItems"] = unlocked
            };
        }

        // ---- store

        public float OfferPrice(Player player, StorePackage offer)
        {
            if (Now() >= player.OffersRefreshAt)
            {
                player.OfferPrices.Clear();
                player.OffersRefreshAt = Now().AddSeconds(Data.SpecialOffersRefreshSeconds);
            }
            float price;
            return player.OfferPrices.TryGetValue(offer.Id, out price) ? price : offer.Price;
        }

        public JObject SpecialOffersStore(Player player)
        {
            var packages = new JArray(Data.SpecialOffers.Select(offer =>
            {
                var package = JObject.FromObject(offer);
                package["Price"] = OfferPrice(player, offer);
                return package;
            }));
            return new JObject
            {
                ["Packages"] = packages,
                ["TimeUntilRefresh"] = (int)Math.Ceiling((player.OffersRefreshAt - Now()).TotalSeconds)
            };
        }

        // ---- friends

        /// <summary>Online, Offline or InSquad (sent to a game since the last login).</summary>
        public string Status(Player player)
        {
            if (player.FixedStatus != null)
            {
                return player.FixedStatus;
            }
            if (!Realtime.IsListening(player.PlayerId) && Now() - player.LastPoll > TimeSpan.FromSeconds(Data.OnlineSeconds))
            {
                return "Offline";
            }
            return player.GameSessionId != null ? "InSquad" : "Online";
        }

        /// <summary>The data file's requests, and every other player who logged in here and is not dealt with yet.</summary>
        public IEnumerable<Player> FriendRequests(Player player)
        {
            return PlayersById.Values.Where(other => other != player && !player.Friends.Contains(other.PublicId)
                && !player.Dismissed.Contains(other.PublicId)
                && (player.FriendRequests.Contains(other.PublicId) || other.ExternalId != null && !other.Dismissed.Contains(player.PublicId)));
        }

        // ---- game sessions

        public GameSession Session(string gameSessionId)
        {
            var key = gameSessionId ?? string.Empty;
            GameSession session;
            if (!GameSessions.TryGetValue(key, out session))
            {
                session = GameSessions[key] = new GameSession { Id = gameSessionId };
            }
            return session;
        }

        /// <summary>A place on the dedicated server: the address the game connects to, with a new player session.</summary>
        public JObject Matchmake(Player player, string gameSessionId)
        {
            var server = Data.DedicatedServer;
            var playerSessionId = "psess-" + Guid.NewGuid().ToString("N");
            PlayerIdByPlayerSession[playerSessionId] = player.PlayerId;
            player.GameSessionId = gameSessionId ?? server.GameSessionId;
            return JObject.FromObject(new
            {
                ServerUrl = server.Address, server.Port, GameSessionId = player.GameSessionId, PlayerSessionId = playerSessionId
            });
        }

        public int PlayersIn(string gameSessionId)
        {
            return PlayersById.Values.Count(player => player.GameSessionId == gameSessionId && Status(player) != "Offline");
        }
    }
}
