/*
 * Shows a victory or defeat overlay after a round ends and removes it when the score screen opens.
 * Awake caches every Image under each container and registers event listeners, which OnDestroy
 * clears. The round-over handler starts Show, which waits, fades the chosen overlay's images in
 * and later deactivates both containers.
 */
using System.Collections;
using Assets.Scripts.Data;
using Assets.Scripts.Utils;
using static Assets.Scripts.Utils.TweenEases;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public partial class AnnouncementsUi : MonoBehaviour
    {
        [Tooltip("The gameobject displaying the Victory Overlay")]
        [SerializeField]
        private GameObject _victoryVisualsContainer;

        [Tooltip("The gameobject displaying the Defeat Overlay")]
        [SerializeField]
        private GameObject _defeatVisualsContainer;

        private Image[] _victoryVisualsImages;
        private Image[] _defeatVisualsImages;

        [Tooltip("The desired duration of visual's fade in and fade out in seconds")]
        [SerializeField]
        private float _fadeDuration = 0.6f;

        [Tooltip("How long to delay the appearance of announcements")]
        [Range(0f, 10f)] [SerializeField]
        private float _appearDelay = 3.0f;

        private void Awake()
        {
            _victoryVisualsImages = _victoryVisualsContainer.GetComponentsInChildren<Image>();
            _defeatVisualsImages = _defeatVisualsContainer.GetComponentsInChildren<Image>();
            RegisterEventListener();
        }

        private void OnDestroy()
        {
            ClearEventListeners();
        }

        private void OnRoundOverClient(RoundOverData roundOverData)
        {
            // DelayScoreScreen is passed as Show's total duration, counted from this call.
            StartCoroutine(Show(roundOverData.DidMyTeamWin, roundOverData.DelayScoreScreen));
        }

        private void OnScoreScreenOpened()
        {
            Hide();
        }

        private IEnumerator Show(bool didMyTeamWin, float duration)
        {
            yield return new WaitForSeconds(_appearDelay);

            _victoryVisualsContainer.SetActive(didMyTeamWin);
            _defeatVisualsContainer.SetActive(!didMyTeamWin);
            Image[] images = didMyTeamWin ? _victoryVisualsImages : _defeatVisualsImages;
            foreach (Image image in images)
            {
                StartCoroutine(FastTween.FadeUiImage(image, 0f, 1f, _fadeDuration, EaseType.linear));
            }

            // Waits the rest of the total: with a total of 8 and _appearDelay of 3, the overlay
            // stays up 5 seconds and is gone 8 seconds after the round ended.
            yield return new WaitForSeconds(duration - _appearDelay);

            _victoryVisualsContainer.SetActive(false);
            _defeatVisualsContainer.SetActive(false);
        }

        private void Hide()
        {
            // Stopping all coroutines also halts the image fades and any Show still waiting, so
            // the overlay cannot appear after the score screen.
            StopAllCoroutines();
            _victoryVisualsContainer.SetActive(false);
            _defeatVisualsContainer.SetActive(false);
        }
    }
}
