/*
 * Drives a lobby overlay that either shows a plain connecting message or waits on a squad invite
 * with a per-second countdown and a cancel button. While waiting, it listens to the static
 * RealtimeMessageManager.RealtimeMessageReceived event: an accept switches to the squad-created
 * text, while a reject, a squad error or a timeout shows a popup and closes. Close is the shared
 * exit. It drops the event subscription, stops the countdown and hides the object, and it runs
 * when the countdown runs out, after a successful cancel request, and on a reject or an error.
 */
using MideRel.ServerComms.GameServerComms;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Social;
using Assets.Scripts.Social.Data;
using Assets.Scripts.Social.Data.Types;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Lobby
{
    public class WaitingCanvas : MonoBehaviour
    {
        [SerializeField]
        private TextAdapter _waitingText;
        [SerializeField]
        private TextAdapter _countdownText;
        [SerializeField]
        private Button _cancelSquadInviteButton;
        /// <summary>
        /// Friend id from the last ShowWaitingForSquadInvite call, sent back with the cancel
        /// request.
        /// </summary>
        private string _invitedFriendId;
        /// <summary>
        /// Seconds left on the countdown, decremented once per TickTimer call.
        /// </summary>
        private int _remainingTime;
        
        [Header("Messages")]
        [SerializeField]
        private string _connectingMessage = "CONNECTING";
        [SerializeField]
        private string _squadInviteWaitMessage = "Waiting for friend to respond";
        [SerializeField]
        private string _squadCreatedMessage = "Squad created, joining game!";
        [SerializeField]
        private string _cancelClickedMessage = "Attempting to cancel invite";


        public void ShowConnectingMessage()
        {
            _countdownText.gameObject.SetActive(false);
            _cancelSquadInviteButton.gameObject.SetActive(false);
            _waitingText.text = _connectingMessage;
            gameObject.SetActive(true);
        }

        public void ShowWaitingForSquadInvite(string invitedFriendId, int timeout)
        {
            // Each call subscribes to the event and starts a repeating timer; Close or OnDestroy
            // undoes both.
            RealtimeMessageManager.RealtimeMessageReceived += OnRealtimeMessageReceived;
            _invitedFriendId = invitedFriendId;
            _countdownText.gameObject.SetActive(true);
            _cancelSquadInviteButton.gameObject.SetActive(true);
            _waitingText.text = _squadInviteWaitMessage;
            _remainingTime = timeout;
            _countdownText.text = _remainingTime.ToString();
            // Unity finds TickTimer by its name string, so renaming the method stops the countdown
            // without a compile error. The first tick comes after one second, then one every
            // second.
            InvokeRepeating("TickTimer", 1.0f, 1.0f);
            gameObject.SetActive(true);
        }

        private void TickTimer()
        {
            _remainingTime -= 1;
            // With a timeout of 3 the text reads 3, then 2, 1 and 0 on the first three ticks; the
            // fourth tick reaches -1 and closes, so 0 stays visible for a full second.
            if (_remainingTime < 0)
            {
                Close();
                return;
            }
            _countdownText.text = _remainingTime.ToString();
        }

        private void OnRealtimeMessageReceived(RealtimeMessage realtimeMessage)
        {
            // Message types other than Error and Squad are ignored.
            switch (realtimeMessage.Type)
            {
                case RealtimeMessageType.Error:
                    HandleRealtimeError(realtimeMessage.Error);
                    break;
                case RealtimeMessageType.Squad:
                    HandleRealtimeSquadMessage(realtimeMessage.SquadMessage);
                    break;
            }
        }

        private void HandleRealtimeSquadMessage(RealtimeSquadData realtimeMessageSquadMessage)
        {
            switch (realtimeMessageSquadMessage.Reason)
            {
                // Accept only swaps the text; the canvas stays open and keeps its subscription.
                case RealtimeSquadDataType.Accept:
                    _countdownText.gameObject.SetActive(false);
                    _cancelSquadInviteButton.gameObject.SetActive(false);
                    _waitingText.text = _squadCreatedMessage;
                    break;
                case RealtimeSquadDataType.Reject:
                    PopupManager.instance.ShowPopup(new BasicTextPopupRequest("Friend rejected squad", "Your friend rejected joining your squad", PopupButtonType.Confirm, "Squad rejected"));
                    Close();
                    break;
                default:
                    // Any other reason throws before Close is reached, so the canvas stays open.
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        private void HandleRealtimeError(RealtimeError realtimeMessageError)
        {
            string message;
            switch (realtimeMessageError.Reason)
            {
                case RealtimeErrorType.SquadError:
                    message = "Failed to create squad, please try again later";
                    break;
                case RealtimeErrorType.Timeout:
                    message = "Your friend did not respond to the friend request";
                    break;
                default:
                    // Unlisted reasons throw here, so no popup is shown and Close is not called.
                    throw new System.ArgumentOutOfRangeException();
            }
            PopupManager.instance.ShowPopup(new BasicTextPopupRequest("Squad request failed", message, PopupButtonType.Confirm, "Squad fail"));
            Close();
        }

        public void OnClickedCancelSquadInvite()
        {
            _waitingText.text = _cancelClickedMessage;
            // The cancel button is hidden at once, so it cannot be pressed again while the request
            // is pending.
            _cancelSquadInviteButton.gameObject.SetActive(false);
            MetaServerWrapper.HandleSquadRequest(_invitedFriendId, RealtimeSquadDataType.Cancel, !StaticConfigurationManager.SharedConfiguration.GameLiftEnabled, CancelSquadInviteCallback);
        }

        private void CancelSquadInviteCallback(Response<JoinFriendResponse> response)
        {
            // On failure nothing is restored: the cancel button stays hidden and the cancelling
            // text remains until something else closes the canvas.
            if (!response.IsOk)
            {
                return;
            }
            Close();
        }

        private void OnDestroy()
        {
            // Both steps stop the timer and the static event from calling into a destroyed
            // component; removing a handler that was never added has no effect.
            CancelInvoke();
            RealtimeMessageManager.RealtimeMessageReceived -= OnRealtimeMessageReceived;
        }

        public void Close()
        {
            // Calling Close more than once only repeats these removals, which then do nothing.
            RealtimeMessageManager.RealtimeMessageReceived -= OnRealtimeMessageReceived;
            CancelInvoke();
            gameObject.SetActive(false);
        }
    }

}
