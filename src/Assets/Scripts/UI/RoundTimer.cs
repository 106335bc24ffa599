/*
 * Shows the client's round countdown in a UI Text as minutes and seconds. The text starts hidden
 * in Awake and appears when the client round starts, and each remaining-time update from the round
 * time manager rewrites it. OnDestroy removes both static subscriptions.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.StateMachine.States;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    [RequireComponent(typeof(Text))]
    public class RoundTimer : MonoBehaviour
    {
        private Text _timerText;

        private void Awake()
        {
            _timerText = GetComponent<Text>();
            _timerText.enabled = false;

            RoundTimeManager.RemainingTimeChangedOnClient += RoundTimeManagerOnRemainingTimeChangedOnClient;
            GameRunningState.RoundStartedClient += OnRoundStartedClient;
        }

        private void OnRoundStartedClient()
        {
            _timerText.enabled = true;
        }

        private void OnDestroy()
        {
            RoundTimeManager.RemainingTimeChangedOnClient -= RoundTimeManagerOnRemainingTimeChangedOnClient;
            GameRunningState.RoundStartedClient -= OnRoundStartedClient;
        }

        private void RoundTimeManagerOnRemainingTimeChangedOnClient(int remainingTime)
        {
            var timeDiffrence = TimeSpan.FromSeconds(remainingTime);
            // Example: 125 seconds gives 02:05; TimeSpan.Minutes excludes whole hours, so 3725
            // seconds also shows 02:05.
            _timerText.text = string.Format("{0}:{1}", timeDiffrence.Minutes.ToString().PadLeft(2, '0'), timeDiffrence.Seconds.ToString().PadLeft(2, '0'));
        }
    }
}
