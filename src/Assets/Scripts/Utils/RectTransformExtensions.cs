using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class RectTransformExtensions
    {
        /// <summary>
        /// The sorting order of the canvas the element is drawn on (its nearest canvas, itself included); 0 outside
        /// any canvas.
        /// </summary>
        public static int GetParentCanvasSortingOrder(this RectTransform rectTransform)
        {
            var canvas = rectTransform.GetComponentInParent<Canvas>();
            return canvas == null ? 0 : canvas.sortingOrder;
        }
    }
}
