/*
 * Exposes a capture progress bar that sits over a world object. Value reads and writes the fill
 * image's fillAmount. IsContested drives the contested animation through an animator parameter.
 * SetFollowTarget hands a Transform to CanvasFollowWorldObject so the bar tracks it on screen.
 */
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class CapturePointProgressBar : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("The progress bar fill image")]
        private Image _progressBarFillImage;
        
        [SerializeField]
        [Tooltip("The animator controlling the contesting graphic")]
        private Animator _contestedVisualAnimator;

        [SerializeField]
        [Tooltip("The follow world object component")]
        private CanvasFollowWorldObject _canvasFollowWorldObject;

        public float Value
        {
            get { return _progressBarFillImage.fillAmount; }
            // The value is the filled fraction of the image, expected between 0 (empty) and 1
            // (full).
            set { _progressBarFillImage.fillAmount = value; }       
        }

        public bool IsContested
        {
            set
            {
                _contestedVisualAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.ArmyOccupying, value);
            }
        }


        /// <summary>
        /// The screen offset is left at its default of zero, so the bar sits exactly on the
        /// target's projected position.
        /// </summary>
        public void SetFollowTarget(Transform followTarget)
        {
            _canvasFollowWorldObject.Follow(followTarget);
        }
    }
}
