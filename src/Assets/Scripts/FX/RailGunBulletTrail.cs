using UnityEngine;

using System.Collections;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using static Assets.Scripts.Utils.TweenEases;

namespace Assets.Scripts.FX
{
    /// <summary>
    /// Handles the effect of a railgun shot.
    /// </summary>
    [RequireComponent(typeof(LineRenderer))]
    public class RailGunBulletTrail : BaseBulletTrail
    {
        #region Members

        private LineRenderer _lineRenderer;
        private Vector3 _originalScale;

        [SerializeField] private float _fadeDelayTime = 1f;   //The amount of time to wait before the trail starts to fade.
        [SerializeField] private float _fadeOutTime = 0.5f;    //The time is will take the trail to fade.

        #endregion

        #region Unity methods

        private void Awake()
        {
            _lineRenderer = GetComponent<LineRenderer>();
            _originalScale = transform.localScale;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fire a railgun shot
        /// </summary>
        /// <param name="start"></param>
        /// <param name="target"></param>
        /// <param name="isRemoteProjectile"></param>
        public override void Fire(Vector3 start, Vector3 target, bool isRemoteProjectile)
        {
            _lineRenderer.SetPosition(0, start);
            _lineRenderer.SetPosition(1, target);

            StartCoroutine(FadeTrail(isRemoteProjectile));
        }

        /// <summary>
        /// Set the trail material, wait, and then fade the trail out.
        /// </summary>
        /// <returns></returns>
        private IEnumerator FadeTrail(bool isRemoteProjectile)
        {
            if (isRemoteProjectile)
            {
                // The scale is set from the original scale, so a pooled trail keeps the
                // same size on each use.
                transform.localScale = _originalScale * EffectManager.Instance.RemoteEffectScaleMultiplier;
                _lineRenderer.sharedMaterial = EffectManager.Instance.RemoteBulletMaterial;
            }
            else
            {
                transform.localScale = _originalScale;
                _lineRenderer.sharedMaterial = EffectManager.Instance.LocalBulletMaterial;
            }

            yield return new WaitForSeconds(_fadeDelayTime);

            yield return FastTween.Tween(1f, 0f, _fadeOutTime, FadeOut, EaseType.linear);

            Recycle();
        }


        //Tweening Actions for fading the color of the line renderer
        private void FadeOut(float alpha)
        {
            Color fadeColor = _lineRenderer.material.GetColor("_TintColor");
            fadeColor.a = alpha;
            _lineRenderer.material.SetColor("_TintColor", fadeColor);
        }

        protected override void ResetObject()
        {
            return;
        }

        #endregion
    }
}
