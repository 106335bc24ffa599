/*
 * Shows a loading caption that follows the game state. It subscribes to the static
 * CobraStateMachine.GameStateChanged event for its whole lifetime and maps each state to one of
 * three round messages, while ShowJoiningSquad sets a fourth text directly. State updates are
 * dropped while the object is inactive in the hierarchy, so SetActive(true) refreshes the text
 * from the current state right after activation.
 */
using System;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class LoadingUI : MonoBehaviour
    {
        private const string ONGOING_ROUND_MESSAGE = "Joining Round";
        private const string RESTARTING_ROUND_MESSAGE = "Restarting Round";
        private const string STARTING_ROUND_MESSAGE = "Starting Round";
        private const string JOINING_SQUAD_MESSAGE = "Joining Squad";

        [SerializeField]
        private Text _message;

        private void Awake()
        {
            // The handler stays attached while the object is hidden, and the active check in
            // ShowMessage filters those calls; OnDestroy removes it so the static event stops
            // calling this component.
            CobraStateMachine.GameStateChanged += OnGameStateChanged;
        }

        private void OnDestroy()
        {
            CobraStateMachine.GameStateChanged -= OnGameStateChanged;
        }

        private void OnGameStateChanged(GameStateType gameStateType)
        {
            ShowMessage(gameStateType);
        }

        public void SetActive(bool isActive)
        {
            // Activation has to come first, or the activeInHierarchy check in ShowMessage would
            // skip this refresh.
            gameObject.SetActive(isActive);
            if (isActive)
            {
                Debug.Log("Game loader set active");
                ShowMessage(CobraStateMachine.Instance.GameState);
            }
        }

        public void ShowJoiningSquad()
        {
            gameObject.SetActive(true);
            // This text lasts only until the next state change arrives while the object is active,
            // which overwrites it with a round message.
            _message.text = JOINING_SQUAD_MESSAGE;
        }

        private void ShowMessage(GameStateType gameState)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            // Any state not listed here throws ArgumentOutOfRangeException, including when reached
            // from the event handler.
            switch (gameState)
            {
                case GameStateType.StartingGameServer:
                case GameStateType.RoundInitialization:
                case GameStateType.UnitSelection:
                    _message.text = STARTING_ROUND_MESSAGE;
                    break;
                case GameStateType.Running:
                case GameStateType.Intermission:
                    _message.text = ONGOING_ROUND_MESSAGE;
                    break;
                case GameStateType.RoundOver:
                case GameStateType.RestartRound:
                    _message.text = RESTARTING_ROUND_MESSAGE;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("gameState", gameState, null);
            }
        }
    }
}
