/*
 * Keeps a running total of currency rewards for one player session, identified by a session token.
 * TrackReward adds each reward with Reward's + operator, and Reset sets the total back to zero.
 * Reward is an immutable pair of soft and hard currency amounts, so every sum produces a new
 * value.
 */
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Server
{
    public partial class PlayerSessionProgressTracker : IDisposable
    {
        // Properties
        public string PlayerSessionToken
        {
            get { return _playerSessionToken; }
        }

        /// <summary>
        /// Total rewards gained in session since connection of the player to the server
        /// </summary>
        public Reward  TotalRewards { get; private set; }


        // Fields
        private readonly PlayerControllerServer _playerController;
        private readonly string _playerSessionToken;


        // Methods

        /// <summary>
        /// Adds the reward to the player's session reward total
        /// </summary>
        /// <param name="reward"></param>
        public void TrackReward(Reward reward)
        {
            // Reward is a struct with readonly fields, so the property gets a new sum rather than
            // being changed in place; e.g. (5, 1) + (3, 0) gives (8, 1).
            TotalRewards += reward;
        }

        public void Reset()
        {
            // The parameterless struct constructor gives both amounts zero, so HasValue then reads
            // false.
            TotalRewards = new Reward();
        }

        void OnRoundOver(int portalsLeft, bool didMonstersWin, List<RoundEndPlayerData> roundEndPlayersData)
        {
        }

        void OnDisconnected(PlayerControllerServer disconnectedPlayer)
        {
        }
    }

    public struct Reward
    {
        // Fields
        public readonly int SoftCurrency;
        public readonly int HardCurrency;


        // Constructors
        public Reward(int softCurrency, int hardCurrency)
        {
            SoftCurrency = softCurrency;
            HardCurrency = hardCurrency;
        }


        // Operators
        public static Reward operator +(Reward a, Reward b)
        {
            return new Reward(
                a.SoftCurrency + b.SoftCurrency, 
                a.HardCurrency + b.HardCurrency);
        }


        // Properties
        public bool HasValue
        {
            // True if either amount is positive; (0, 0) and (-2, 0) both give false.
            get { return SoftCurrency > 0 || HardCurrency > 0; }
        }


        // Methods
        public override string ToString()
        {
            return  $"SoftCurrency: {SoftCurrency}, HardCurrency: {HardCurrency}";
        }
    }
}
