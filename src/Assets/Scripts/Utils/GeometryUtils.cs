using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class GeometryUtils
    {
        /// <summary>
        /// Get the intersection point of two lines. May return null if the lines are parallel.
        /// </summary>
        /// <param name="point1Start">The start of the first line</param>
        /// <param name="point1End">The end of the first line</param>
        /// <param name="point2Start">The start of the second line</param>
        /// <param name="point2End">The end of the second line</param>
        /// <returns>The intersection point</returns>
        public static Vector2? GetLineIntersectionPoint(Vector2 point1Start, Vector2 point1End, Vector2 point2Start, Vector2 point2End)
        {
            // Each line is written as a*x + b*y = c and solved by Cramer's rule. The lines are
            // infinite, so the point may lie outside both segments.
            var a1 = point1End.y - point1Start.y;
            var b1 = point1Start.x - point1End.x;
            var c1 = a1 * point1Start.x + b1 * point1Start.y;

            var a2 = point2End.y - point2Start.y;
            var b2 = point2Start.x - point2End.x;
            var c2 = a2 * point2Start.x + b2 * point2Start.y;

            var det = a1 * b2 - a2 * b1;
            // Only an exact zero counts as parallel. Nearly parallel lines give a very distant
            // point.
            if (det == 0f)
            {
                //Lines parallel or coincident
                return null;
            }
            // E.g. (0,0)-(2,2) and (0,2)-(2,0) give det -8 and the point (1,1).
            return new Vector2((b2 * c1 - b1 * c2) / det, (a1 * c2 - a2 * c1) / det);
        }

        /// <summary>
        /// Is the the first direction facing in a similar direction to the second, or are they perpendicular or in opposite directions. 
        /// </summary>
        /// <param name="directionA">A direction</param>
        /// <param name="directionB">Another direction</param>
        /// <returns>True if the two direction are facing similar directions.</returns>
        public static bool IsFacingDirection(Vector2 directionA, Vector2 directionB)
        {
            //>0 if lines are facing a similar direction.
            return Vector2.Dot(directionA, directionB) > 0;
        }
    }
}
