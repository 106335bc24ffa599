/*
 * Fills a slider and its markers to show how far the tutorial has progressed. AnimateProgress
 * turns the phase into a target fraction. Once the scene with build index 1 is active, it starts a
 * tween on a shared helper object. Each tween step sets the slider value and marks every marker it
 * has reached as complete.
 */
using System.Collections;
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.Utils;
using static Assets.Scripts.Utils.TweenEases;
using MideRel.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Tutorial.Progress_Bar
{
    /// <summary>
    /// Manages the tutorial progress bar displaying the progress of the tutorial instructions 
    /// </summary>
    public class TutorialProgressBar : MonoBehaviour 
    {
        [Tooltip("The tutorial progress slider component")]
        [SerializeField] private Slider _tutorialProgressSlider;
        /// <summary>
        /// This is the number of gaps between markers, so the first marker sits at 0 and the last
        /// at 1.
        /// </summary>
        private int ProgressMarkersCount => _progressMarkers.Length - 1;
        
        [SerializeField, Tooltip("The tutorial progress markers")]
        private TutorialProgressMarker[] _progressMarkers;
        private int _currentGamePhaseIndex;
        private float _targetProgressPercentage = 0f;
        [Tooltip("The duration of the progress tween")]
        [SerializeField] private float _progressTweenDuration = 2f;
        private Coroutine _progressBarAnimationCoroutine;
        [Tooltip("The ease type")]
        [SerializeField] private EaseType _easeType = EaseType.easeOutExpo;
        private void OnDestroy()
        {
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            
            if (_progressBarAnimationCoroutine == null)
            { 
                return;
            }

            // The coroutine runs on the helper object rather than this one, so it is stopped here
            // to keep ProgressCallback from running after this object is gone.
            JBMonoHelper.HelperGameObject.StopCoroutine(_progressBarAnimationCoroutine);
        }

        public void Hide() => gameObject.SetActive(false);

        public void AnimateProgress(GameTutorialPhase gameTutorialPhase)
        {
            gameObject.SetActive(true);
            _currentGamePhaseIndex = (int)gameTutorialPhase;
         
            // With five markers the divisor is 4, so phase value 2 gives 0.5; the clamp caps later
            // phases at 1.
            _targetProgressPercentage = Mathf.Clamp01((float)_currentGamePhaseIndex / (float)ProgressMarkersCount);
            // Phase 0 leaves the slider and markers untouched, with no tween.
            if (_targetProgressPercentage.Equals(0f))
            {
                return;
            }
            
            if (SceneManager.GetActiveScene().buildIndex == 1)
            {
                StartAnimating();
                return;
            }

            // Otherwise the tween waits until scene 1 becomes active; OnActiveSceneChanged then
            // unsubscribes and starts it.
            SceneManager.activeSceneChanged += OnActiveSceneChanged;
        }
        
        private void StartAnimating()
        {
            _progressBarAnimationCoroutine = JBMonoHelper.HelperGameObject.StartCoroutine(InternalAnimateProgressBar(_targetProgressPercentage));
        }
        
        private void OnActiveSceneChanged(Scene previousScene, Scene scene)
        {
            if (scene.buildIndex != 1)
            {
                return;
            }

            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            StartAnimating();
        }

        private IEnumerator InternalAnimateProgressBar(float progressPercentage)
        {
            // The tween always starts from 0, not from the slider's current value.
            yield return FastTween.Tween(0f, progressPercentage, _progressTweenDuration, ProgressCallback, _easeType, null, false);
            _progressBarAnimationCoroutine = null;
        }

        private void ProgressCallback(float percentage)
        {
            _tutorialProgressSlider.value = percentage;
            for (int i = 0; i < _progressMarkers.Length; i++)
            {
                // if the marker is inside the current slider progress, make it complete
                if (((float)i / ProgressMarkersCount) <= percentage)
                {
                    // Markers are only set complete here and never reset; at 0.5 with five
                    // markers, markers 0 to 2 complete.
                    _progressMarkers[i].SetCompletion(true);
                }
            }
        }
    }
}
