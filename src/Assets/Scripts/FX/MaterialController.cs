/*
 * Maps MaterialProperty values to cached shader property IDs and lets one component drive a single
 * cloned material across a filtered set of child renderers. The renderer list and the clone are
 * built lazily the first time SharedMaterial or SetMaterial is used. Every setter changes the
 * clone and then reassigns it to each kept renderer, so all of them show the same values. The
 * additive color read at setup is what ResetAdditiveColor and TweenAdditive restore.
 */
using UnityEngine;

using System.Linq;
using System.Collections;
using System.Collections.Generic;
using static Assets.Scripts.Utils.TweenEases;
using Assets.Scripts.Utils;
using MideRel.Extensions;

namespace Assets.Scripts.FX
{
    public static class MaterialConsts
    {
        #region Control Shader Properties

        /// <summary>
        /// IDs are computed once during static initialization. Color and TintColor both map to
        /// "_TintColor", so setting either changes the same shader property.
        /// </summary>
        public static readonly Dictionary<MaterialProperty, int> PropertyDictionary =
            new Dictionary<MaterialProperty, int>
            {
                {MaterialProperty.AdditiveMagnitude, Shader.PropertyToID("_AdditiveMagnitude")},
                {MaterialProperty.RefractionMagnitude, Shader.PropertyToID("_RefractionMagnitude")},
                {MaterialProperty.Opacity, Shader.PropertyToID("_Opacity")},
                {MaterialProperty.AdditiveColor, Shader.PropertyToID("_AdditiveColor")},
                {MaterialProperty.Color, Shader.PropertyToID("_TintColor")},
                {MaterialProperty.FresnelStrength, Shader.PropertyToID("_FresnelStrength")},
                {MaterialProperty.FresnelColor, Shader.PropertyToID("_FresnelColor")},
                {MaterialProperty.UVOffsetOpacity, Shader.PropertyToID("_UV_OffsetOpacity")},
                {MaterialProperty.OutlineColor, Shader.PropertyToID("_OutlineColor")},
                {MaterialProperty.OutlineWidth, Shader.PropertyToID("_OutlineWidth")},
                {MaterialProperty.TintColor, Shader.PropertyToID("_TintColor")},
                {MaterialProperty.MaskXScale, Shader.PropertyToID("_MaskXScale")},
                {MaterialProperty.AdditiveUvColor, Shader.PropertyToID("_AdditiveUvColor")
                }
            };

        #endregion
    }

    public class MaterialController : MonoBehaviour
    {
        #region Fields

        [SerializeField] private Shader _baseShader;
        [SerializeField] private Material _baseMaterial;
        /// <summary>
        /// The per-controller copy that every kept renderer shares; the source asset itself is
        /// never written to.
        /// </summary>
        private Material _sharedMaterial;

        /// <summary>
        /// Child renderers that passed the filters in TryGetRenderers; destroyed entries are
        /// dropped in UpdateMaterials.
        /// </summary>
        private List<Renderer> _renderers;
        private Renderer[] _childRenderers;

        /// <summary>
        /// A renderer is skipped when its GameObject name equals one of these exactly.
        /// </summary>
        private readonly string[] _excludedRendererNames = new[] { "Blob Shadow", "RotorBladeEffect" };
        /// <summary>
        /// Read from the copy during setup; it stays at its default value when the shader has no
        /// AdditiveColor property.
        /// </summary>
        private Color _originalAdditiveColor;
        #endregion

        #region Public properties

        public Material SharedMaterial
        {
            get
            {
                // If no child renderer matches, the copy stays null, so each later access scans
                // the children again.
                if (_sharedMaterial == null)
                {
                    TryGetRenderers();
                }
                return _sharedMaterial;
            }
        }

        private void TryCacheAdditiveColor()
        {
            // When the property is missing, the previously cached color is kept.
            if (!_sharedMaterial.HasProperty(GetPropertyHash(MaterialProperty.AdditiveColor)))
            {
                return;
            }

            _originalAdditiveColor = _sharedMaterial.GetColor(GetPropertyHash(MaterialProperty.AdditiveColor));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Assigning a material replaces the copy with a copy of it, so the asset stays untouched,
        /// but leaves the renderer list as it is, unless the list has never been built.
        /// </summary>
        public void SetMaterial(Material material)
        {
            // Building the list here also clones and caches a material from the first match, but
            // that clone is replaced on the next line; the additive color cached from it is not
            // read again.
            if (_renderers == null)
            {
                TryGetRenderers();
            }

            // A null argument clears the copy; UpdateMaterials then reads SharedMaterial, which
            // scans the children again and, if any renderer still matches, clones the first
            // match's current material.
            _sharedMaterial = material ? new Material(material) : null;

            UpdateMaterials();
        }

        private void TryGetRenderers() 
        {
            _childRenderers = GetComponentsInChildren<Renderer>(true);
            // The list is a separate copy of the children, so the filtering below removes nothing
            // from _childRenderers.
            _renderers = !_childRenderers.IsNullOrEmpty()
                ? GetComponentsInChildren<Renderer>(true).ToList()
                : new List<Renderer>();

            // Walking backwards lets RemoveAt drop entries without shifting ones not yet checked.
            for (var i = _renderers.Count - 1; i >= 0; i--)
            {
                // A renderer is dropped if it has no material, if _baseShader is set and differs,
                // if its name is excluded, or if _baseMaterial is set and its name is not a
                // substring of the material name, so "Body" still matches "Body (Instance)".
                if (_renderers[i].sharedMaterial == null 
                || (_baseShader != null && _renderers[i].sharedMaterial.shader != _baseShader) 
                || _excludedRendererNames.Contains(_renderers[i].gameObject.name)
                || (_baseMaterial != null && !_renderers[i].sharedMaterial.name.Contains(_baseMaterial.name)))
                {
                    _renderers.RemoveAt(i);
                }
            }

            // With no match the method returns before cloning, so _sharedMaterial keeps its
            // previous value, which is null on the first scan.
            if (_renderers.Count == 0)
            {
                Debug.LogWarningFormat("Material Controller has no matching renderers on children {0}", gameObject.name);
                return;
            }

            SetupMaterials();
            TryCacheAdditiveColor();
        }

        private void SetupMaterials()
        {
            // Only the first kept renderer's material is cloned; the other kept renderers get this
            // same clone in UpdateMaterials, replacing their own materials.
            _sharedMaterial = new Material(_renderers[0].sharedMaterial);
        }

        private void UpdateMaterials()
        {
            // Unity's bool conversion treats a destroyed material as false, and reading
            // SharedMaterial may trigger the lazy scan.
            if (SharedMaterial == false || _renderers == null || _renderers.Count == 0) return;

            for (int i = _renderers.Count - 1; i >= 0; i--)
            {
                var renderer = _renderers[i];
                if (renderer == null)
                {
                    _renderers.RemoveAt(i);
                    continue;
                }

                // All kept renderers reference one instance, so a single property change appears
                // on every one of them.
                renderer.sharedMaterial = _sharedMaterial;
            }
        }

        /// <summary>
        /// Sets material float property
        /// </summary>
        /// <param name="materialProperty"></param>
        /// <param name="value"></param>
        public void SetMaterialProperty(MaterialProperty materialProperty, float value)
        {
            // Going through SharedMaterial means a first call can set up the renderers and the
            // copy before the value is written.
            if (SharedMaterial == false)
            {
                Debug.LogWarningFormat("Tried to set {0} property of object {1}, but the shared material is null", materialProperty, gameObject.name);
                return;
            }

            _sharedMaterial.SetFloat(GetPropertyHash(materialProperty), value);

            UpdateMaterials();
        }

        public float GetFloatMaterialPropertyValue(MaterialProperty materialProperty)
        {
            if (SharedMaterial == false)
            {
                Debug.LogWarningFormat("Tried to get float property {0} from shared material of object {1}, but the shared material is null", materialProperty, gameObject.name);
                // Returns 0 as a fallback when no material could be set up.
                return 0;
            }

            return _sharedMaterial.GetFloat(GetPropertyHash(materialProperty));
        }

        public Color GetColorMaterialPropertyValue(MaterialProperty materialProperty)
        {
            if (SharedMaterial == false)
            {
                Debug.LogWarningFormat("Tried to get color property {0} from shared material of object {1}, but the shared material is null", materialProperty, gameObject.name);
                // Returns white as a fallback when no material could be set up.
                return Color.white;
            }

            return _sharedMaterial.GetColor(GetPropertyHash(materialProperty));
        }

        /// <summary>
        /// Sets material color property
        /// </summary>
        /// <param name="materialProperty"></param>
        /// <param name="color"></param>
        public void SetMaterialProperty(MaterialProperty materialProperty, Color color)
        {
            if (SharedMaterial == false)
            {
                // Unlike the other setters, this one returns without logging a warning.
                return;
            }

            _sharedMaterial.SetColor(GetPropertyHash(materialProperty), color);

            UpdateMaterials();
        }

        //For demon laugh animation event. Should be set for single particular renderer color additive property.
        public void SetAdditiveColor(Color additiveColor)
        {
            if (SharedMaterial == false)
            {
                Debug.LogWarningFormat("Tried to set additiver color of object {0}, but the shared material is null", gameObject.name);
                return;
            }

            _sharedMaterial.SetColor(GetPropertyHash(MaterialProperty.AdditiveColor), additiveColor);

            UpdateMaterials();
        }

        public void ResetAdditiveColor()
        {
            // Restores the color captured when the copy was first made from the renderers.
            SetAdditiveColor(_originalAdditiveColor);
        }

        private int GetPropertyHash(MaterialProperty materialProperty)
        {
            int propertyHash;
            // Enum values missing from the dictionary log a warning and return 0, which callers
            // then pass to the material as the property ID.
            if (!MaterialConsts.PropertyDictionary.TryGetValue(materialProperty, out propertyHash))
            {
                Debug.LogWarning("Attempted to change a material property but no such property found on property dictionary");
                return 0;
            }

            return propertyHash;
        }

        /// <summary>
        /// Sets the color, runs the magnitude tween as a nested coroutine, and then restores the
        /// cached color, so it has to be run through StartCoroutine.
        /// </summary>
        public IEnumerator TweenAdditive(Color additiveColor, float startMagnitude, float endMagnitude, float tweenDuration, EaseType easeType = EaseType.linear)
        {
            SetAdditiveColor(additiveColor);
            yield return TweenMaterialProperty(MaterialProperty.AdditiveMagnitude, startMagnitude, endMagnitude, tweenDuration, easeType); 
            ResetAdditiveColor();
        }

        public IEnumerator TweenMaterialProperty(MaterialProperty materialProperty, float startValue, float endValue, float tweenDuration, EaseType easeType = EaseType.linear)
        {
            // Each tween step calls SetMaterialProperty, which reassigns the copy to every kept
            // renderer.
            yield return FastTween.Tween(startValue, endValue, tweenDuration, f => { SetMaterialProperty(materialProperty, f); }, easeType);
        }

        #endregion
    }
}
