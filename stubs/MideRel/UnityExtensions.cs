// Stand-in for the maker's extension methods on engine types (MideRel.Extensions), written from this
// project's callers.
using UnityEngine;

namespace MideRel.Extensions
{
    public static class TransformExtensions
    {
        public static void SetPositionY(this Transform transform, float y)
        {
            var position = transform.position;
            position.y = y;
            transform.position = position;
        }

        /// <summary>The first T on this transform or on one of its parents, nearest first; null if none.</summary>
        public static T GetComponentInParents<T>(this Transform transform) where T : Component
        {
            for (var current = transform; current != null; current = current.parent)
            {
                var component = current.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
            }
            return null;
        }
    }
}
