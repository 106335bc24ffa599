/*
 * Base for placeable level-design models: it holds inspector flags for scaling and a default
 * layer, and reports a size that is either the world scale or the combined bounds of all child
 * renderers, depending on _useTransformScale.
 */
using Assets.Scripts.Types;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    public abstract class BaseElementModel : MonoBehaviour
    {
        [SerializeField] private bool _useTransformScale;
        [SerializeField] private bool _useScaleHandles;
        [SerializeField] private bool _strechable;
        [SerializeField] private LayerType _defaultLayer;

        public LayerType DefaultLayer { get { return _defaultLayer; } }
        /// <summary>
        /// True when the world scale equals one under Unity's approximate Vector3 equality.
        /// </summary>
        public bool IsFinalModel { get { return transform.lossyScale == Vector3.one; } }
        public bool UseScaleHandles { get { return _useScaleHandles; } }
        public bool Strechable { get { return _strechable; } }

        public virtual Vector3 Size { get { return _useTransformScale ? transform.lossyScale : ModelSize; } }
        public Vector3 ModelSize
        {
            get
            {
                // Starting from a unit box at the pivot means the result is never below 1 on any
                // axis and always contains the pivot: with the pivot at 0 and one renderer
                // spanning x 2..6, the width is 6.5.
                Bounds b = new Bounds(transform.position, Vector3.one);
                Renderer[] renderers = GetComponentsInChildren<Renderer>();
                foreach (Renderer r in renderers)
                {
                    b.Encapsulate(r.bounds);
                }

                return b.size;
            }
        }
    }
}
