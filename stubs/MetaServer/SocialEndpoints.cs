// Stand-in for the game's meta server, written from the game's calls: friends, squads and matchmaking. Friends are
// named by their public id. Every other player who logged in here asks to be a friend until answered. Squad
// invites and answers and the address of a match go to the player's realtime channel (channel = PlayerId).
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MetaServer
{
    public partial class Endpoints
    {
        private void Push(Player to, JObject message)
        {
            _state.Realtime.Publish(to.PlayerId, message.ToString(Formatting.None));
        }

        private JObject SquadPush(string reason, Player from)
        {
            return new JObject
            {
                ["Type"] = "Squad",
                ["SquadMessage"] = new JObject
                {
                    ["Reason"] = reason, ["Name"] = from.Name, ["PublicId"] = from.PublicId, ["Timeout"] = _state.Data.SquadInviteTimeout
                }
            };
        }

        private static JObject MatchmakePush(JObject matchmake)
        {
            return new JObject { ["Type"] = "Matchmake", ["Matchmake"] = matchmake };
        }

        private JObject GetFriends(Player player, JObject request)
        {
            var friends = player.Friends.Select(_state.PlayerByPublicId).Where(friend => friend != null);
            return JObject.FromObject(new
            {
                Friends = friends.Select(friend => new
                {
                    Id = friend.PublicId, friend.Name, friend.Rank, Status = _state.Status(friend), Arena = _state.Arena(friend)
                }),
                FriendRequests = _state.FriendRequests(player).Select(other => new { Id = other.PublicId, other.Name, other.Rank })
            });
        }

        /// <summary>Accept makes both friends; Ignore drops the request; Block also ends a friendship.</summary>
        private JObject FriendRequestMessage(Player player, JObject request)
        {
            var other = _state.PlayerByPublicId((string)request["FriendId"]);
            if (other == null || other == player)
            {
                return Refuse(StatusCode.GeneralError, "no player " + request["FriendId"]);
            }
            switch ((int?)request["Action"])
            {
                case 0:
                    if (!_state.FriendRequests(player).Contains(other))
                    {
                        return Refuse(StatusCode.GeneralError, "no request from " + other.PublicId);
                    }
                    player.Friends.Add(other.PublicId);
                    other.Friends.Add(player.PublicId);
                    break;
                case 1:
                    player.Dismissed.Add(other.PublicId);
                    break;
                case 2:
                    player.Dismissed.Add(other.PublicId);
                    player.Friends.Remove(other.PublicId);
                    other.Friends.Remove(player.PublicId);
                    break;
                default:
                    return Refuse(StatusCode.GeneralError, "no action " + request["Action"]);
            }
            player.FriendRequests.Remove(other.PublicId);
            return Ok();
        }

        private Player Friend(Player player, JObject request)
        {
            var friendId = (string)request["FriendId"];
            return player.Friends.Contains(friendId) ? _state.PlayerByPublicId(friendId) : null;
        }

        /// <summary>A friend in a game: a place on the same game server, unless it is full.</summary>
        private JObject JoinToFriend(Player player, JObject request)
        {
            var friend = Friend(player, request);
            if (friend == null)
            {
                return Refuse(StatusCode.GeneralError, "not a friend: " + request["FriendId"]);
            }
            switch (_state.Status(friend))
            {
                case "Offline":
                    return Refuse(StatusCode.FriendIsOffline, friend.Name + " is offline");
                case "Online":
                    return Refuse(StatusCode.FriendInLobby, friend.Name + " is in the lobby");
            }
            var gameSessionId = friend.GameSessionId ?? _state.Data.DedicatedServer.GameSessionId;
            if (_state.PlayersIn(gameSessionId) >= _state.Data.DedicatedServer.MaxPlayers)
            {
                return Refuse(StatusCode.GameSessionFull, "the game is full");
            }
            return new JObject { ["Matchmake"] = _state.Matchmake(player, gameSessionId) };
        }

        /// <summary>The invite goes to the friend's channel; it stands for SquadInviteTimeout seconds.</summary>
        private JObject SquadInvite(Player player, JObject request)
        {
            var friend = Friend(player, request);
            if (friend == null)
            {
                return Refuse(StatusCode.GeneralError, "not a friend: " + request["FriendId"]);
            }
            switch (_state.Status(friend))
            {
                case "Offline":
                    return Refuse(StatusCode.FriendIsOffline, friend.Name + " is offline");
                case "InSquad":
                    return Refuse(StatusCode.FriendInSquad, friend.Name + " is in a game");
            }
            _state.SquadInvites.RemoveAll(invite => invite.From == player.PlayerId);
            var squadInvite = new SquadInvite
            {
                From = player.PlayerId, To = friend.PlayerId, Expires = _state.Now().AddSeconds(_state.Data.SquadInviteTimeout)
            };
            _state.SquadInvites.Add(squadInvite);
            Push(friend, SquadPush("Invite", player));
            Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(_state.Data.SquadInviteTimeout)).ConfigureAwait(false);
                lock (_state)
                {
                    // Unanswered: the inviter hears it timed out, the friend's invite goes away.
                    if (_state.SquadInvites.Remove(squadInvite))
                    {
                        Push(player, new JObject { ["Type"] = "Error", ["Error"] = new JObject { ["Reason"] = "Timeout" } });
                        Push(friend, SquadPush("Cancel", player));
                    }
                }
            });
            return new JObject { ["Timeout"] = _state.Data.SquadInviteTimeout };
        }

        /// <summary>
        /// Accept (FriendId: the inviter): both go to a game server, the inviter hears the answer and where to go;
        /// Reject: the inviter hears it; Cancel (FriendId: the invited friend): the friend hears it.
        /// </summary>
        private JObject SquadMessage(Player player, JObject request)
        {
            var other = _state.PlayerByPublicId((string)request["FriendId"]);
            var action = (int?)request["Action"];
            if (other == null)
            {
                return Refuse(StatusCode.GeneralError, "no player " + request["FriendId"]);
            }
            var from = action == 1 ? player : other;
            var to = action == 1 ? other : player;
            var invite = _state.SquadInvites.FirstOrDefault(candidate => candidate.From == from.PlayerId && candidate.To == to.PlayerId);
            if (invite == null || invite.Expires < _state.Now())
            {
                return Refuse(StatusCode.GeneralError, "no squad invite from " + from.PublicId + " to " + to.PublicId);
            }
            _state.SquadInvites.Remove(invite);
            switch (action)
            {
                case 0:
                    var gameSessionId = _state.Data.DedicatedServer.GameSessionId;
                    Push(other, SquadPush("Accept", player));
                    Push(other, MatchmakePush(_state.Matchmake(other, gameSessionId)));
                    return new JObject { ["Matchmake"] = _state.Matchmake(player, gameSessionId) };
                case 1:
                    Push(other, SquadPush("Cancel", player));
                    return Ok();
                case 3:
                    Push(other, SquadPush("Reject", player));
                    return Ok();
                default:
                    return Refuse(StatusCode.GeneralError, "no squad action " + request["Action"]);
            }
        }

        /// <summary>A place on the dedicated server, told on the player's channel a moment after the reply.</summary>
        private JObject Matchmake(Player player, JObject request)
        {
            var matchmake = MatchmakePush(_state.Matchmake(player, _state.Data.DedicatedServer.GameSessionId));
            var delay = TimeSpan.FromSeconds(_state.Data.MatchmakeDelaySeconds);
            Task.Run(async () =>
            {
                await Task.Delay(delay).ConfigureAwait(false);
                Push(player, matchmake);
            });
            return Ok();
        }
    }
}
