// Stand-in for the game's meta server, written from the game's calls: the game server's reports (its start, a
// player's login by session token, round start and round over, a player leaving). Round results change the
// players' state here; they reach a player's client at its next login.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MetaServer
{
    public partial class Endpoints
    {
        private const string BotPrefix = "b_";

        /// <summary>The server parameters of the data file; the meta server's clock; the content version.</summary>
        private JObject ServerStarted(JObject request)
        {
            _state.Session((string)request["internalSessionId"]);
            return new JObject
            {
                ["ServerParams"] = _state.Data.ServerParams,
                ["Timestamp"] = new DateTimeOffset(_state.Now()).ToUnixTimeSeconds(),
                ["Version"] = _state.Data.ContentVersion
            };
        }

        /// <summary>The player behind the client's session token joins the game session.</summary>
        private JObject InternalLogin(JObject request)
        {
            var player = _state.PlayerBySession((string)request["token"]);
            if (player == null)
            {
                return Refuse(StatusCode.GeneralError, "unknown session token");
            }
            var gameSessionId = (string)request["internalSessionId"];
            _state.Session(gameSessionId).Players.Add(player.PlayerId);
            player.GameSessionId = gameSessionId ?? _state.Data.DedicatedServer.GameSessionId;
            var playerSessionId = (string)request["externalSessionId"];
            if (playerSessionId != null)
            {
                _state.PlayerIdByPlayerSession[playerSessionId] = player.PlayerId;
            }
            return JObject.FromObject(new
            {
                player.Name, player.PlayerId, player.PublicId, PlayerData = _state.PlayerData(player), Items = _state.ArmoryItems(player)
            });
        }

        /// <summary>
        /// The round's monsters start again from no mutation points, every army player gains one (so the one who
        /// waited longest is chosen first). Bots are keyed "b_{points}_{id}" and carry their points in the key.
        /// </summary>
        private JObject RoundStarted(JObject request)
        {
            var session = _state.Session((string)request["gameSessionId"]);
            var monsters = Ids(request["monstersPlayerIds"]);
            var army = Ids(request["armyPlayerIds"]);
            session.Monsters = new HashSet<string>(monsters);
            session.Army = new HashSet<string>(army);
            var points = new JObject();
            foreach (var id in monsters)
            {
                points[id] = session.MutationPoints[Key(id)] = 0;
            }
            foreach (var id in army)
            {
                points[id] = session.MutationPoints[Key(id)] = MutationPoints(session, id) + 1;
            }
            return new JObject { ["PlayersNewMutationPointState"] = points };
        }

        private static List<string> Ids(JToken ids)
        {
            return ids == null || ids.Type == JTokenType.Null ? new List<string>() : ids.Select(id => (string)id).ToList();
        }

        /// <summary>A bot's key without its points; a player's id as it is.</summary>
        private static string Key(string id)
        {
            var parts = id.Split('_');
            return id.StartsWith(BotPrefix) && parts.Length > 2 ? BotPrefix + string.Join("_", parts.Skip(2)) : id;
        }

        private static int MutationPoints(GameSession session, string id)
        {
            var parts = id.Split('_');
            int points;
            if (id.StartsWith(BotPrefix) && parts.Length > 2 && int.TryParse(parts[1], out points))
            {
                return points;
            }
            return session.MutationPoints.TryGetValue(id, out points) ? points : 0;
        }

        /// <summary>Applies the round's results to each player: rank points, arena, coins, crown points, monster wins, an army chest.</summary>
        private JObject RoundOver(JObject request)
        {
            var session = _state.Session((string)request["gameSessionId"]);
            var winner = request["winner"];
            var monstersWon = winner != null && (winner.Type == JTokenType.Integer ? (int)winner == 1 : (string)winner == "Monster");
            var rewards = _state.Data.RoundRewards;
            var results = new JArray();
            foreach (var entry in (JArray)request["playersData"] ?? new JArray())
            {
                Player player;
                if (!_state.PlayersById.TryGetValue((string)entry["Id"] ?? string.Empty, out player))
                {
                    continue;
                }
                var place = Math.Max(1, (int?)entry["RoundRank"] ?? 1);
                var isMonster = session.Monsters.Contains(player.PlayerId);
                var won = isMonster == monstersWon;
                var oldArena = _state.Arena(player);

                var rankBefore = player.Rank;
                player.Rank = Math.Max(0, player.Rank + (won ? Math.Max(1, rewards.WinRankPoints - rewards.RankPointsPerPlace * (place - 1)) : rewards.LoseRankPoints));
                player.LastRoundRankPoints = player.Rank - rankBefore;
                var cash = won ? rewards.WinCash : rewards.LoseCash;
                player.Cash += cash;

                var crownPoints = 0;
                var receivedCrownChest = false;
                if (!isMonster)
                {
                    crownPoints = won ? (place <= rewards.CrownPointsByPlace.Count ? rewards.CrownPointsByPlace[place - 1] : 0) : (place == 1 ? 1 : 0);
                    var max = _state.Data.CrownChestMaxPoints;
                    receivedCrownChest = player.CrownPoints < max && player.CrownPoints + crownPoints >= max;
                    player.CrownPoints += crownPoints;
                }
                var receivedMonsterChest = false;
                if (isMonster && won)
                {
                    receivedMonsterChest = player.MonsterWins == 0;
                    player.MonsterWins++;
                }
                var chestType = "None";
                var freeSlot = player.ArmyChests.FirstOrDefault(slot => slot.ChestType == null);
                if (won && freeSlot != null)
                {
                    chestType = _state.Data.RoundChests[player.RoundWins % _state.Data.RoundChests.Count];
                    freeSlot.ChestType = chestType;
                    freeSlot.Arena = _state.Arena(player);
                }
                if (won)
                {
                    player.RoundWins++;
                }

                var result = JObject.FromObject(new
                {
                    Id = player.PlayerId,
                    CrownPoints = crownPoints,
                    ReceivedCrownChest = receivedCrownChest,
                    ReceivedMonsterChest = receivedMonsterChest,
                    ChestType = chestType,
                    RankPoints = player.LastRoundRankPoints,
                    TotalRankPoints = player.Rank,
                    Arena = _state.Arena(player),
                    Gems = player.Gems,
                    Cash = player.Cash,
                    MaxRankPoints = _state.MaxRankPoints(player),
                    NextCrownChest = 0,
                    NextMonsterChest = 0
                });
                result["Unlocks"] = ReachArena(player, oldArena);
                results.Add(result);
            }
            return new JObject
            {
                ["PlayersNewMutationPointState"] = JObject.FromObject(session.MutationPoints.Where(points => !points.Key.StartsWith(BotPrefix))
                    .ToDictionary(points => points.Key, points => points.Value)),
                ["PlayersData"] = results
            };
        }

        /// <summary>Units (with their loadout's items) and items of the arenas reached; null when none was.</summary>
        private JToken ReachArena(Player player, int oldArena)
        {
            var arena = _state.Arena(player);
            if (arena <= oldArena)
            {
                return null;
            }
            var unlock = new ArenaUnlock { NewArena = arena, Roles = new List<string>(), Items = new List<string>() };
            foreach (var unit in _state.Data.Units.Where(unit => unit.Arena > oldArena && unit.Arena <= arena))
            {
                unlock.Roles.Add(unit.UnitType);
                player.Equipped[unit.UnitType] = unit.Abilities.ToList();
                foreach (var ability in unit.Abilities.Where(ability => ability != "None" && ability != "Empty" && player.Items.All(item => item.Id != ability)))
                {
                    _state.AddItem(player, ability, 0);
                    unlock.Items.Add(ability);
                }
            }
            player.PendingUnlocks.Add(unlock);
            return JObject.FromObject(new
            {
                unlock.NewArena,
                unlock.Roles,
                Items = player.Items.Where(item => unlock.Items.Contains(item.Id)).Select(_state.ArmoryItem),
                EquippedItems = unlock.Roles.Select(role => new { UnitType = role, Abilities = player.Equipped[role] })
            });
        }

        /// <summary>The leaving player (by the player session it was given) and its last round's rank points.</summary>
        private JObject PlayerLeft(JObject request)
        {
            var playerSessionId = (string)request["externalSessionId"];
            string playerId;
            if (playerSessionId == null || !_state.PlayerIdByPlayerSession.TryGetValue(playerSessionId, out playerId))
            {
                return Refuse(StatusCode.GeneralError, "unknown player session " + playerSessionId);
            }
            var player = _state.PlayersById[playerId];
            _state.Session((string)request["internalSessionId"]).Players.Remove(playerId);
            player.GameSessionId = null;
            return JObject.FromObject(new { player.PlayerId, RankPoints = player.LastRoundRankPoints, TotalRankPoints = player.Rank });
        }

        private JObject GameSessionTerminated(JObject request)
        {
            var gameSessionId = (string)request["internalSessionId"];
            _state.GameSessions.Remove(gameSessionId ?? string.Empty);
            foreach (var player in _state.PlayersById.Values.Where(player => player.GameSessionId == gameSessionId))
            {
                player.GameSessionId = null;
            }
            return Ok();
        }
    }
}
