using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class ShortExtensions
    {
        // conforming to a simple sentinel value scheme to determine if a short represents a valid angle.
        // readers can imagine a nullable short, where the sentinel value is 32767
        // casting an angle into a short may cause unintended wrapping if the angle is > 360 or < -360
        public static Vector3 AngleAsDirection(this short angle)
        {
            // The sentinel yields the zero vector. Otherwise 0 gives forward and 90 rotates
            // forward about up to (1, 0, 0).
            var direction = Vector3.zero;

            if (angle != short.MaxValue)
            {
                direction = Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward;
            }

            return direction;
        }
    }
}
