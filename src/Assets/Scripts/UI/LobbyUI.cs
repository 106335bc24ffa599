/*
 * Handles the lobby's Play button. A click disables the button, shows a connecting message and
 * asks the meta server for a game server. A successful answer leaves the lobby waiting, while a
 * failed one logs the error, closes the waiting canvas and re-enables the button. The click
 * listener is added in InternalInit and removed in InternalOnDestroy, so each add has a matching
 * remove.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.UI.Lobby;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// The lobby canvas: its Play button asks the meta server for a match and shows the waiting canvas until the
    /// game server's address arrives on the realtime channel.
    /// </summary>
    public class LobbyUI : MonoSingleton<LobbyUI>
    {
        [SerializeField]
        private Button _playButton;
        [SerializeField]
        private WaitingCanvas _waitingCanvas;

        public WaitingCanvas WaitingCanvas { get { return _waitingCanvas; } }

        protected override void InternalInit()
        {
            _playButton.onClick.AddListener(OnPlayClicked);
        }

        protected override void InternalOnDestroy()
        {
            _playButton.onClick.RemoveListener(OnPlayClicked);
        }

        public void SetPlayButton(bool isVisible)
        {
            _playButton.gameObject.SetActive(isVisible);
        }

        private void OnPlayClicked()
        {
            // A click while a connection attempt is already under way is ignored, so repeated
            // clicks cannot start a second request.
            if (MetaServerWrapper.IsConnectingToGameServer)
            {
                return;
            }

            _playButton.interactable = false;
            _waitingCanvas.ShowConnectingMessage();
            MetaServerWrapper.GetGameServerToConnect(!StaticConfigurationManager.SharedConfiguration.GameLiftEnabled, OnMatchmakingResponse);
        }

        private void OnMatchmakingResponse(Response<MatchmakingResponse> response)
        {
            // On success the button stays disabled and the waiting canvas stays open; nothing in
            // the response itself is used here.
            if (response.IsOk)
            {
                return;
            }

            Debug.LogWarningFormat("Matchmaking failed: {0}", response.ServerResponse == null ? "no response" : response.ServerResponse.ErrorMessage);
            _waitingCanvas.Close();
            _playButton.interactable = true;
        }
    }
}
