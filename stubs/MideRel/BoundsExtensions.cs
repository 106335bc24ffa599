// Stand-in for the maker's extension methods on engine types (MideRel.Extensions), written from this
// project's callers.
using UnityEngine;

namespace MideRel.Extensions
{
    public static class BoundsExtensions
    {
        /// <summary>The smallest bounds holding both.</summary>
        public static Bounds CombineBounds(this Bounds first, Bounds second)
        {
            first.Encapsulate(second);
            return first;
        }
    }
}
