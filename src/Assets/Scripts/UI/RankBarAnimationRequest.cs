/*
 * Holds the current and new rank and arena values for one rank bar animation. IsLeveledUp and
 * IsLeveledDown compare only the two arena maximums.
 */
namespace Assets.Scripts.UI {
    public class RankBarAnimationRequest
    {
        public int CurrentPrevArenaMax { get; set; }
        public int NewPrevArenaMax     { get; set; }
        public int CurrentRank         { get; set; }
        public int NewRank             { get; set; }
        public int CurrentArenaMax     { get; set; }
        public int NewArenaMax         { get; set; }

        /// <summary>
        /// When the maximums are equal, both flags are false.
        /// </summary>
        public bool IsLeveledUp   => CurrentArenaMax < NewArenaMax;
        public bool IsLeveledDown => CurrentArenaMax > NewArenaMax;
        public float AnimationDiration { get; set; }
    }
}
