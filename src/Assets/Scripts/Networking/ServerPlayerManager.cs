using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Player.Controller;
using UnityEngine;

namespace Assets.Scripts.Networking
{
    /// <summary>
    /// Provides a way to retrieve or search for a player controller by its session token
    /// </summary>
    public static class ServerPlayerManager
    {
        public static int PlayerCount
        {
            get { return PlayerControllers.Count; }
        }

        public static int HumanPlayersCount
        {
            get { return HumanPlayers.Count; }
        }

        /// <summary>
        /// Keyed by session token, so at most one controller is held per token.
        /// </summary>
        private static readonly Dictionary<string, PlayerControllerServer> PlayerControllers = new Dictionary<string, PlayerControllerServer>();
        /// <summary>
        /// Holds only non-bot controllers and is kept apart from the dictionary, so both must be
        /// changed together.
        /// </summary>
        private static readonly List<PlayerControllerServer> HumanPlayers = new List<PlayerControllerServer>();

        public static void Clear()
        {
            PlayerControllers.Clear();
            HumanPlayers.Clear();
        }

        /// <summary>
        /// Registers a player controller with its session token
        /// </summary>
        public static void RegisterPlayer(string sessionToken, PlayerControllerServer newPlayerController)
        {
            // A null or empty token is ignored, so the player is never registered and neither
            // count changes.
            if (string.IsNullOrEmpty(sessionToken))
            {
                return;
            }

            PlayerControllerServer oldPlayerController;
            if (PlayerControllers.TryGetValue(sessionToken, out oldPlayerController))
            {
                HumanPlayers.Remove(oldPlayerController);
            }

            // The indexer replaces any controller already held under this token instead of
            // throwing.
            PlayerControllers[sessionToken] = newPlayerController;

            // Any controller previously held under this token has left the list, so the list
            // keeps one entry per token like the dictionary.
            if (!newPlayerController.IsBot)
            {
                HumanPlayers.Add(newPlayerController);
            }
        }

        /// <summary>
        /// Removes a player
        /// </summary>
        public static void UnregisterPlayer(string sessionToken)
        {
            if (string.IsNullOrEmpty(sessionToken))
            {
                return;
            }

            PlayerControllerServer playerControllerServer;
            // An unknown token returns here, so unregistering twice does nothing.
            if (!PlayerControllers.TryGetValue(sessionToken, out playerControllerServer))
            {
                return;
            }

            PlayerControllers.Remove(sessionToken);
            // List.Remove takes out only the first match; for a bot it finds nothing and returns
            // false.
            HumanPlayers.Remove(playerControllerServer);
        }

        /// <summary>
        /// Is a player registered with the given session token
        /// </summary>
        public static bool IsPlayerRegisteredWithSessionToken(string sessionToken)
        {
            // ContainsKey throws on a null token, unlike the register and unregister methods.
            return PlayerControllers.ContainsKey(sessionToken);
        }

        /// <summary>
        /// Is the playerID already taken / registered
        /// </summary>
        public static bool IsPlayerIdAlreadyRegistered(string playerId)
        {
            // This is a linear scan over all controllers, so player ids are not indexed.
            return PlayerControllers.Values.Any(playerController => playerController.PlayerId == playerId);
        }

        /// <summary>
        /// Retrieves a player with a given session token
        /// </summary>
        /// <returns>Null if no player is found</returns>
        public static PlayerControllerServer GetPlayerControllerBySessionToken(string sessionToken)
        {
            return !IsPlayerRegisteredWithSessionToken(sessionToken) ? null : PlayerControllers[sessionToken];
        }

        /// <summary>
        /// Retrieves a player with a given playerID
        /// </summary>
        /// <returns>The player controller by player id.</returns>
        /// <param name="playerId">Player identifier.</param>
        public static PlayerControllerServer GetPlayerControllerByPlayerId(string playerId)
        {
            return PlayerControllers.Values.FirstOrDefault(playerControllerServer => playerControllerServer.PlayerId == playerId);
        }

        /// <summary>
        /// Provides an enumerable that allows to run over all the registered players
        /// The collection changes when we register / unregister a player
        /// </summary>
        /// <value>All players.</value>
        public static IEnumerable<PlayerControllerServer> AllPlayers
        {
            // This is the live dictionary view, so registering or unregistering while enumerating
            // it throws.
            get{ return PlayerControllers.Values; }
        }

        /// <summary>
        /// Provides an enumerable that allows to run over all the registered and human players
        /// The collection changes when we register / unregister a player
        /// </summary>
        /// <value>All human players.</value>
        public static IEnumerable<PlayerControllerServer> AllHumanPlayers
        {
            get { return HumanPlayers; }
        }

        /// <summary>
        /// Gets all controllers that belong to bots.
        /// </summary>
        /// <value>All bot controllers.</value>
        public static IEnumerable<PlayerControllerServer> AllBotPlayers
        {
            get
            {
                var playerControllerServers = PlayerControllers.Values;
                // ToList makes a snapshot copy, so this one can be enumerated while players
                // change.
                return playerControllerServers.Where(playerController => playerController.IsBot).ToList();
            }
        }
    }
}
