using Pathfinding;

namespace Assets.Scripts.AI.Influence_Maps
{
    /// <summary>
    /// Turns a penalty mask of the influence map into path costs, so bots' paths bend around the
    /// tiles the mask marks.
    /// </summary>
    public static class PenaltyManager
    {
        /// <summary>
        /// Each tile the mask holds gets its value times the mask's multiplier as the node's
        /// penalty; a negative product counts as no penalty.
        /// </summary>
        public static void ApplyPenaltyMask(GridGraph graph, InfluenceMapApplication application)
        {
            AstarInfluenceMask mask = application.Mask;
            int[] indexes = mask.ValueIndexes;
            for (int i = 0; i < mask.ValueIndexesLength; i++)
            {
                int tileIndex = indexes[i];
                float penalty = mask.CheapGet(tileIndex) * application.Multiplier;
                graph.nodes[tileIndex].Penalty = penalty > 0 ? (uint)penalty : 0u;
            }
        }
    }
}
