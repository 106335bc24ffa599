/*
 * Adds a scale pulse to the artillery arc, so the grenade model grows toward the middle of its
 * flight and shrinks back as it lands.
 */
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    /// <summary>
    /// This class represents a grenade projetile weapon
    /// </summary>
    public class GrenadeProjectile : ArtilleryProjectile
    {
        #region Private member data

        [SerializeField][Tooltip("The transform of the model we will manipulate scale on")]
        private Transform _modelTransform;

        [SerializeField][Tooltip("The scale range we will tween the model by - first value is minimum scale, first value is maximum scale")]
        private Vector2 _scaleRange = new Vector2(1f, 2f);

        #endregion

        #region Private Methods

        protected override void ProjectileTweenProgress(float progress, Vector3 startPosition, Vector3 target, Vector3 center)
        {
            base.ProjectileTweenProgress(progress, startPosition, target, center);

            // Triangle curve over progress: 0 gives 0, 0.25 gives 0.5, 0.5 gives 1, 1 gives 0;
            // with the default range (1, 2) the model scales 1, 1.5, 2, then back to 1.
            float scaleFactor = 1 - Mathf.Abs(2 * progress - 1);

            float scale = _scaleRange.x + (_scaleRange.y - _scaleRange.x) * scaleFactor;

            _modelTransform.localScale = Vector3.one * scale;
        }

        #endregion
    }
}
