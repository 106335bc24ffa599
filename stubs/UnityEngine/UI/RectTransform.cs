// Stand-in for the engine's RectTransform, written from this project's callers: a transform with a size and
// a pivot, anchored at its parent's centre (no layout runs). Its rect and anchored position are computed for real.
namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        private Vector2 _sizeDelta = new Vector2(100f, 100f);
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta
        {
            get => _sizeDelta;
            set => _sizeDelta = value;
        }

        public Vector2 pivot
        {
            get => _pivot;
            set => _pivot = value;
        }

        /// <summary>The rectangle in local space: its size is sizeDelta, the pivot at the origin.</summary>
        public Rect rect => new Rect(-(_pivot * _sizeDelta), _sizeDelta);

        /// <summary>The pivot's position relative to the centre of the parent's rect.</summary>
        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorPoint;
            set => localPosition = new Vector3(value.x + AnchorPoint.x, value.y + AnchorPoint.y, localPosition.z);
        }

        private Vector2 AnchorPoint => parent is RectTransform p ? p.rect.center : Vector2.zero;
    }

    public static class RectTransformUtility
    {
        /// <summary>True if the screen point falls inside the rect (screen space is world space for an overlay canvas).</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return rect.rect.Contains(rect.InverseTransformPoint(screenPoint));
        }
    }
}
