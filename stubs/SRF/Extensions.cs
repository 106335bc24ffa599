// Stand-in for the SRF utility library (part of SRDebugger), written from this project's
// callers: its Transform and float extension methods.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SRF
{
    public static class SRFTransformExtensions
    {
        /// <summary>
        /// The children as they are now, so the caller may destroy or move them while iterating.
        /// </summary>
        public static IEnumerable<Transform> GetChildren(this Transform transform)
        {
            return transform.Cast<Transform>().ToList();
        }
    }

    public static class SRFFloatExtensions
    {
        public static bool ApproxZero(this float value)
        {
            return Mathf.Approximately(0f, value);
        }
    }
}
