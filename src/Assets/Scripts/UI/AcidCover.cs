/*
 * Flashes a full-screen image that fades from opaque to transparent over a given time, then hides
 * it again.
 */
using Assets.Scripts.Utils;
using static Assets.Scripts.Utils.TweenEases;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    [RequireComponent(typeof(Image))]
    public class AcidCover : MonoSingleton<AcidCover>
	{
		private Image _acidCoverImage;

		[SerializeField]
		private EaseType _fadeOutEaseType = EaseType.easeInCubic;

		protected override void InternalInit()
		{
			_acidCoverImage = GetComponent<Image>();
			_acidCoverImage.enabled = false;
		}


		protected override void InternalOnDestroy()
		{
		}

		public void Activate(float duration)
		{
			// Stops an earlier fade first, so its end callback cannot hide the image during the
			// new one.
			StopAllCoroutines();
			_acidCoverImage.enabled = true;
			StartCoroutine(FastTween.FadeUiImage(_acidCoverImage, 1f, 0f, duration, _fadeOutEaseType, () => _acidCoverImage.enabled = false));
		}
	}
}
