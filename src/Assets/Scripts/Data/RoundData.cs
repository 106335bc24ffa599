using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;

namespace Assets.Scripts.Data
{
    /// <summary>
    /// Server-side facts about the round in play: its id, how many players joined it, and how far
    /// the monsters have pushed through the city's segments.
    /// </summary>
    public static class RoundData
    {
        /// <summary>
        /// Difficulty of the first segment of a round.
        /// </summary>
        private const int FIRST_SEGMENT_DIFFICULTY = 1;

        public static string RoundId { get; private set; }
        public static int PlayersJoinedInRoundCounter { get; private set; }
        public static int PassedSegments { get; private set; }
        public static int CurrentSegmentDifficulty { get; private set; } = FIRST_SEGMENT_DIFFICULTY;

        static RoundData()
        {
            PlayerControllerServer.PlayerLoggedIn += player => PlayersJoinedInRoundCounter++;
        }

        public static void SetRoundId(string roundId)
        {
            RoundId = roundId;
        }

        /// <summary>
        /// Back to the first segment with nobody counted, as the round restarts.
        /// </summary>
        public static void Reset()
        {
            PlayersJoinedInRoundCounter = 0;
            PassedSegments = 0;
            CurrentSegmentDifficulty = FIRST_SEGMENT_DIFFICULTY;
        }

        public static void IncrementPassedSegments()
        {
            PassedSegments++;
        }

        public static void IncrementCurrentSegmentDifficulty()
        {
            CurrentSegmentDifficulty++;
        }

        /// <summary>
        /// The monsters win once they are past the hardest segment there is: no segment is left to
        /// spawn for the next difficulty.
        /// </summary>
        public static bool CheckMonstersVictory()
        {
            return CurrentSegmentDifficulty > SegmentManager.GetHighestSegmentLevel();
        }
    }
}
