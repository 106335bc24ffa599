// Stand-in for the game's meta server, written from the game's calls: the client's account endpoints (preloader,
// login, name, armory, tutorial, leaderboard). Replies carry no envelope: the reply object itself, its status
// in StatusCode (absent or Ok: accepted).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MetaServer
{
    /// <summary>The game's StatusCodeType, by name.</summary>
    public enum StatusCode
    {
        Ok,
        GeneralError,
        InvalidGameVersion,
        InsufficientResources,
        InsufficientAmountForLevelUp,
        InsufficientCashForLevelUp,
        IapFailed,
        FriendIsOffline,
        FriendInSquad,
        FriendInLobby,
        GameSessionFull
    }

    public partial class Endpoints
    {
        private const int LastTutorialPhase = 4;
        private const int TutorialCompleted = 5;
        // The lobby tutorial's upgrade phase, its last (the monster chest's) and the phase that waits for the game phases.
        private const int LobbyUpgradePhase = 2;
        private const int LastLobbyPhase = 3;
        private const int LobbyWaitingPhase = 4;
        private const int LeaderboardSize = 10;
        private const int RelativePlayers = 2;

        private readonly MetaState _state;

        public Endpoints(MetaState state)
        {
            _state = state;
            All = new Dictionary<string, Func<JObject, JObject>>
            {
                ["get_preloader_data"] = GetPreloaderData,
                ["login"] = Login,
                ["set_name"] = User(SetName),
                ["upgrade_item"] = User(UpgradeItem),
                ["set_equipped_items"] = User(SetEquippedItems),
                ["update_tutorial_phase"] = User(UpdateTutorialPhase),
                ["get_global_leaderboard"] = User(GetGlobalLeaderboard),
                ["open_chest"] = User(OpenArmyChest),
                ["claim_chest"] = User(ClaimArmyChest),
                ["force_claim_chest"] = User(ForceClaimArmyChest),
                ["claim_free_chest"] = User(ClaimFreeChest),
                ["claim_crown_chest"] = User(ClaimCrownChest),
                ["claim_monster_chest"] = User(ClaimMonsterChest),
                ["reprocess_chests"] = User(ReprocessChests),
                ["get_chest_details"] = GetChestDetails,
                ["buy_inner_package"] = User(BuyInnerPackage),
                ["buy_special_offer_package"] = User(BuySpecialOfferPackage),
                ["reprocess_special_offer_packages"] = User(ReprocessSpecialOfferPackages),
                ["start_transaction"] = User(StartTransaction),
                ["process_transaction"] = User(ProcessTransaction),
                ["cancel_transaction"] = User(CancelTransaction),
                ["get_friends"] = User(GetFriends),
                ["friend_request_message"] = User(FriendRequestMessage),
                ["join_to_friend"] = User(JoinToFriend),
                ["squad_invite"] = User(SquadInvite),
                ["squad_message"] = User(SquadMessage),
                ["matchmake"] = User(Matchmake),
                ["server_started"] = ServerStarted,
                ["internal_login"] = InternalLogin,
                ["round_started"] = RoundStarted,
                ["round_over"] = RoundOver,
                ["player_left"] = PlayerLeft,
                ["game_session_terminated"] = GameSessionTerminated
            };
        }

        /// <summary>Endpoint name -> handler of its request (called under the state's lock).</summary>
        public Dictionary<string, Func<JObject, JObject>> All { get; }

        public static JObject Refuse(StatusCode statusCode, string error)
        {
            return new JObject { ["StatusCode"] = statusCode.ToString(), ["Error"] = error };
        }

        private static JObject Ok()
        {
            return new JObject();
        }

        /// <summary>An endpoint of a logged-in player, named by the request's SessionToken.</summary>
        private Func<JObject, JObject> User(Func<Player, JObject, JObject> endpoint)
        {
            return request =>
            {
                var player = _state.PlayerBySession((string)request["SessionToken"]);
                return player == null ? Refuse(StatusCode.GeneralError, "unknown session token") : endpoint(player, request);
            };
        }

        private JObject GetPreloaderData(JObject request)
        {
            return new JObject { ["IsMaintaneceMode"] = _state.MaintenanceMode };
        }

        /// <summary>A player per device id (made from the starting profile on its first login), a new session token.</summary>
        private JObject Login(JObject request)
        {
            if ((int?)request["GameVersion"] != _state.Data.GameVersion)
            {
                return Refuse(StatusCode.InvalidGameVersion, "game version " + request["GameVersion"] + " is not " + _state.Data.GameVersion);
            }
            var externalId = (string)request["IdType"] + ":" + (string)request["ExternalId"];
            string playerId;
            var isFirstLogin = !_state.PlayerIdByExternalId.TryGetValue(externalId, out playerId);
            var player = isFirstLogin ? _state.NewPlayer(null, null, externalId) : _state.PlayersById[playerId];
            var now = _state.Now();
            var firstToday = isFirstLogin || player.LastLogin.Date != now.Date;
            player.LastLogin = now;
            player.GameSessionId = null;
            player.LastPoll = now;
            var token = Guid.NewGuid().ToString("N");
            _state.PlayerIdBySessionToken[token] = player.PlayerId;

            var data = _state.Data;
            var arena = _state.Arena(player);
            var unlocks = player.PendingUnlocks.LastOrDefault();
            JObject arenaUnlocks = null;
            if (unlocks != null)
            {
                var roles = player.PendingUnlocks.SelectMany(unlock => unlock.Roles).ToList();
                var items = player.PendingUnlocks.SelectMany(unlock => unlock.Items).ToList();
                arenaUnlocks = JObject.FromObject(new
                {
                    unlocks.NewArena,
                    Roles = roles,
                    Items = player.Items.Where(item => items.Contains(item.Id)).Select(_state.ArmoryItem),
                    EquippedItems = roles.Select(role => new { UnitType = role, Abilities = player.Equipped[role] })
                });
                player.PendingUnlocks.Clear();
            }
            return JObject.FromObject(new
            {
                SessionToken = token,
                player.PlayerId,
                player.Name,
                IsFirstLogin = isFirstLogin,
                DUP = firstToday,
                Timestamp = new DateTimeOffset(now).ToUnixTimeSeconds(),
                data.ClientMessage,
                TutorialGamePhase = player.TutorialGamePhase,
                TutorialLobbyPhase = player.TutorialLobbyPhase,
                CoinsStore = data.CoinsStore,
                ChestsStore = data.ChestsStore,
                IapStore = data.IapStore,
                SpecialOffersStore = _state.SpecialOffersStore(player),
                PromotionalPopups = data.PromotionalPopups.Select(popup =>
                {
                    var copy = (JObject)popup.DeepClone();
                    copy["BackgroundImageUrl"] = _state.Resource((string)popup["BackgroundImageUrl"]);
                    copy["ButtonImageUrl"] = _state.Resource((string)popup["ButtonImageUrl"]);
                    return copy;
                }),
                ArenaUnlocks = arenaUnlocks,
                LockedItems = data.Items.Where(item => item.Arena > arena).ToDictionary(item => item.Id, item => item.Arena),
                UnlockedItems = _state.UnlockedNotOwned(player).Select(item => new { item.Id, UpgradeData = _state.NextUpgrade(1) }),
                Social = new { InviteFriendUrl = _state.Resource(data.InviteFriendUrl) },
                ClientVariables = new { data.CrownChestMaxPoints },
                player.PublicId,
                PlayerData = _state.PlayerData(player),
                Items = _state.ArmoryItems(player),
                // Every unit's loadout, the locked ones' too (the game lists its units from here).
                EquippedItems = data.Units.Select(unit => new
                {
                    unit.UnitType, Abilities = player.Equipped.TryGetValue(unit.UnitType, out var loadout) ? loadout : unit.Abilities
                }),
                LockedUnits = data.Units.Where(unit => unit.Arena > arena).ToDictionary(unit => unit.UnitType, unit => unit.Arena),
                MaxRankPoints = _state.MaxRankPoints(player),
                PrevMaxRankPoints = _state.PrevMaxRankPoints(player),
                Chests = _state.ArmyChests(player),
                FreeChest = _state.FreeChest(player),
                MonsterChest = _state.MonsterChest(player),
                CrownChest = _state.CrownChest(player)
            });
        }

        private JObject SetName(Player player, JObject request)
        {
            var name = ((string)request["Name"] ?? string.Empty).Trim();
            if (name.Length < 3)
            {
                return Refuse(StatusCode.GeneralError, "a name has at least 3 letters");
            }
            player.Name = name;
            return Ok();
        }

        /// <summary>Pays the next level's coins and copies of the item.</summary>
        private JObject UpgradeItem(Player player, JObject request)
        {
            var id = (string)request["ItemId"];
            var item = player.Items.FirstOrDefault(owned => owned.Id == id);
            if (item == null)
            {
                return Refuse(StatusCode.GeneralError, "no item " + id);
            }
            var step = _state.NextUpgrade(item.Level);
            var reply = JObject.FromObject(new { item.Id, CurrentLevel = item.Level, CurrentAmount = item.Amount, UpgradeData = step });
            if (step == null)
            {
                reply.Merge(Refuse(StatusCode.GeneralError, id + " is at its last level"));
            }
            else if (item.Amount < step.Amount)
            {
                reply.Merge(Refuse(StatusCode.InsufficientAmountForLevelUp, string.Format("{0} of {1} copies", item.Amount, step.Amount)));
            }
            else if (player.Cash < step.Cash)
            {
                reply.Merge(Refuse(StatusCode.InsufficientCashForLevelUp, string.Format("{0} of {1} coins", player.Cash, step.Cash)));
            }
            else
            {
                item.Amount -= step.Amount;
                player.Cash -= step.Cash;
                item.Level++;
                reply = JObject.FromObject(new { item.Id, CurrentLevel = item.Level, CurrentAmount = item.Amount, UpgradeData = _state.NextUpgrade(item.Level) });
            }
            reply["PlayerData"] = _state.PlayerData(player);
            return reply;
        }

        /// <summary>Keeps a unit's loadout: owned items only, each in its slot ("None" for an empty one).</summary>
        private JObject SetEquippedItems(Player player, JObject request)
        {
            var unitType = UnitName(request["UnitType"]);
            if (unitType == null || !player.Equipped.ContainsKey(unitType))
            {
                return Refuse(StatusCode.GeneralError, "no unit " + request["UnitType"]);
            }
            var loadout = new List<string>();
            foreach (var equipment in (JArray)request["Equipments"] ?? new JArray())
            {
                var itemId = (string)equipment["ItemId"] ?? "None";
                var slot = (int)equipment["SlotIndex"];
                if (itemId != "None" && itemId != "Empty" && player.Items.All(item => item.Id != itemId))
                {
                    return Refuse(StatusCode.GeneralError, "not owned: " + itemId);
                }
                while (loadout.Count <= slot)
                {
                    loadout.Add("None");
                }
                loadout[slot] = itemId;
            }
            player.Equipped[unitType] = loadout;
            return Ok();
        }

        /// <summary>A unit type sent as its number (the game's UnitType order) or its name.</summary>
        private string UnitName(JToken unitType)
        {
            if (unitType == null)
            {
                return null;
            }
            if (unitType.Type == JTokenType.Integer)
            {
                var index = (int)unitType;
                return index >= 0 && index < UnitTypes.Length ? UnitTypes[index] : null;
            }
            return (string)unitType;
        }

        /// <summary>The game's UnitType names in their order (the requests send the number).</summary>
        private static readonly string[] UnitTypes =
        {
            "Soldier", "RpgSoldier", "Medic", "Engineer", "Helicopter", "JetFighter", "Mech", "Artillery", "Humvee",
            "HumveeGunner", "GatlingTurretGunner", "DummySoldier", "DummyHelicopter", "DummyMonster", "Bruiser", "Crawler",
            "BugMinion", "Aztec"
        };

        /// <summary>Keeps the phase just completed; after the last one the tutorial counts as completed.</summary>
        private JObject UpdateTutorialPhase(Player player, JObject request)
        {
            var gamePhase = (int?)request["GamePhase"];
            var lobbyPhase = (int?)request["LobbyPhase"];
            if (gamePhase == null && lobbyPhase == null)
            {
                return Refuse(StatusCode.GeneralError, "no phase");
            }
            if (gamePhase != null)
            {
                if (gamePhase >= LastTutorialPhase)
                {
                    // The last game phase is a win as the monster (reported twice, as it and as completed): the
                    // lobby tutorial's monster-chest phase (chosen by the chest the login reports) finds its chest.
                    player.MonsterWins = Math.Max(1, player.MonsterWins);
                    // A lobby tutorial that waited for the game phases goes on after its upgrade phase: to the monster chest.
                    if (player.TutorialLobbyPhase == LobbyWaitingPhase)
                    {
                        player.TutorialLobbyPhase = LobbyUpgradePhase;
                    }
                }
                player.TutorialGamePhase = gamePhase >= LastTutorialPhase ? TutorialCompleted : gamePhase.Value;
            }
            if (lobbyPhase != null)
            {
                player.TutorialLobbyPhase = lobbyPhase == LastLobbyPhase || lobbyPhase >= TutorialCompleted ? TutorialCompleted : lobbyPhase.Value;
            }
            return Ok();
        }

        /// <summary>Every player by rank points; the top ten, and the two above and below the player when lower.</summary>
        private JObject GetGlobalLeaderboard(Player player, JObject request)
        {
            var ranked = _state.PlayersById.Values.OrderByDescending(other => other.Rank).ThenBy(other => other.Name).ToList();
            object Row(Player other) => new { other.Name, other.PublicId, other.Rank, Arena = _state.Arena(other) };
            var position = ranked.IndexOf(player) + 1;
            var top = position > LeaderboardSize
                ? ranked.Skip(Math.Max(LeaderboardSize, position - 1 - RelativePlayers)).Take(position - 1 - Math.Max(LeaderboardSize, position - 1 - RelativePlayers))
                : Enumerable.Empty<Player>();
            var bottom = position > LeaderboardSize ? ranked.Skip(position).Take(RelativePlayers) : Enumerable.Empty<Player>();
            return JObject.FromObject(new
            {
                Leaderboard = new
                {
                    Players = ranked.Take(LeaderboardSize).Select(Row),
                    TopRelativePlayers = top.Select(Row),
                    BottomRelativePlayers = bottom.Select(Row)
                },
                PlayerPosition = position
            });
        }
    }
}
