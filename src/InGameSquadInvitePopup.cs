/*
 * Shows an in-game squad invite that slides in, counts down and slides out. Show sets the text,
 * timer and starting position, then starts the slide-in coroutine; AnimatePopup disables the
 * buttons during each tween and sets _isActive only after slide-in, so RespondToSquadInvite
 * ignores clicks until then. Update shrinks the timer bar each frame and calls Close when the
 * timeout runs out. Accepting first runs a join-squad handshake when a local player controller
 * exists and then sends an accept request; rejecting sends a reject. A successful response
 * connects to any returned game server and closes the popup; a failure shows an error popup.
 */
using System.Collections;
using Assets.Scripts;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Requests;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Social.Data.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using UnityEngine;
using UnityEngine.UI;


public class InGameSquadInvitePopup : MonoBehaviour
{
    /// <summary>
    /// Passed to string.Format with the player name as the only argument, so {0} is replaced by the
    /// name.
    /// </summary>
    [SerializeField] [TextArea] [Tooltip("Text to display when receiving an invite. MUST have a {0} text for player name!")]
    private string _textFormat = "<color=#edc51d>{0}</color> wants to squad up with you";

    [SerializeField]
    private TextAdapter _inviteText;

    [SerializeField]
    private Image _timeFillImage;

    [SerializeField]
    private RectTransform _popup;

    [SerializeField] [Tooltip("The amount of time to tween the window in")] [Range(0.1f, 2)]
    private float _tweenTime = 0.5f;

    [SerializeField]
    private Button[] _buttons;

    private string _playerId;
    private bool _isActive;
    private float _originalRemainingTime;
    private float _remainingTime;
    /// <summary>
    /// Full bar width captured in Awake; Update scales sizeDelta.x against it.
    /// </summary>
    private float _originalTimeFillWidth;

    private void Awake()
    {
        _originalTimeFillWidth = _timeFillImage.rectTransform.rect.width;
    }

    public void Show(string playerName, string playerId, float timeout)
    {
        // An invite without a name or id can't be shown or answered, so it is dropped and the
        // popup stays as it was.
        if (string.IsNullOrEmpty(playerName) || string.IsNullOrEmpty(playerId))
        {
            Debug.LogWarning("Received squad invite without player name or id!");
            return;
        }

        var rect = _timeFillImage.rectTransform.rect;
        rect.width = _originalTimeFillWidth;
        // Both start at the timeout, so the fill ratio in Update begins at 1.
        _remainingTime = _originalRemainingTime = timeout;

        _playerId = playerId;
        _inviteText.text = string.Format(_textFormat, playerName);

        var pos = _popup.position;
        // Puts the popup at its hidden x offset before it becomes visible; AnimatePopup then
        // tweens from the same offset on anchoredPosition.
        pos.x = _popup.rect.width;
        _popup.position = pos;

        // Stays false until the slide-in finishes, which blocks responses during the tween.
        _isActive = false;

        // Turns Update back on, since Close turns it off.
        enabled = true;
        gameObject.SetActive(true);
        gameObject.WaitForGameObjectActive().Done(() => StartCoroutine(AnimatePopup(true)));
    }

    private void SetButtonsEnabled(bool enabled)
    {
        _buttons.ForEach(button => button.interactable = enabled);
    }

    private IEnumerator AnimatePopup(bool isShown)
    {
        SetButtonsEnabled(false);
        var position = _popup.anchoredPosition;
        // Slide-in runs from x = width to 0, and slide-out runs from 0 to width; a popup 400 wide
        // tweens from 400 to 0 when shown.
        position.x = isShown ? _popup.rect.width : 0;
        var targetPosition = position;
        targetPosition.x = !isShown ? _popup.rect.width : 0;
        yield return FastTween.Tween(position, targetPosition, _tweenTime, newPosition => { _popup.anchoredPosition = newPosition; }, TweenEases.EaseType.linear);
        if (isShown)
        {
            SetButtonsEnabled(true);
            _isActive = true;
        }
        else
        {
            // The object is deactivated only after the slide-out ends, so the animation stays
            // visible.
            gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        _remainingTime -= Time.deltaTime;
        // Close disables this component, so Update stops after this frame.
        if (_remainingTime <= 0)
        {
            Close();
            return;
        }

        var diff = _timeFillImage.rectTransform.sizeDelta;
        // With a 10-second timeout, 2.5 seconds left and an original width of 300, the ratio is
        // 0.25 and the width is 75.
        diff.x = Mathf.Lerp(0, _originalTimeFillWidth, _remainingTime / _originalRemainingTime);
        _timeFillImage.rectTransform.sizeDelta = diff;
    }

    public void Close()
    {
        // StartCoroutine can't run on an inactive object, and an already hidden popup has nothing
        // to animate.
        if (!gameObject.activeInHierarchy)
            return;

        enabled = false;
        _isActive = false;
        StartCoroutine(AnimatePopup(false));
    }

    public void RespondToSquadInvite(bool didAccept)
    {
        if (!_isActive)
            return;

        // Cleared first so a second click can't send another request.
        _isActive = false;
        SetButtonsEnabled(false);
        if (didAccept)
        {
            MonoSingleton<GameUIManager>.instance.LoadingScreen.ShowJoiningSquad();
            // With a local player controller, the handshake must succeed before joining; if it
            // fails, the error popup is shown and the client is disconnected.
            if (PlayerControllerClient.Me != null)
            {
                PlayerControllerClient.Me.OwningProxy.JoinSquadHandshake.Value.StartHandshake().Then(JoinSquad).Catch(a =>
                {
                    ShowErrorPopup();
                    PlayerControllerClient.Me.ForceClientDisconnect(true);
                });
            }
            else
            {
                JoinSquad();
            }
        }
        else
        {
            // Rejections skip the handshake but still go through SquadResponseCallback, so the
            // popup closes on success.
            MetaServerWrapper.HandleSquadRequest(_playerId, RealtimeSquadDataType.Reject, !StaticConfigurationManager.SharedConfiguration.GameLiftEnabled, SquadResponseCallback);
        }
    }

    private void JoinSquad()
    {
        MetaServerWrapper.HandleSquadRequest(_playerId, RealtimeSquadDataType.Accept, !StaticConfigurationManager.SharedConfiguration.GameLiftEnabled, SquadResponseCallback);
    }

    private void SquadResponseCallback(MideRel.ServerComms.GameServerComms.Response<JoinFriendResponse> response)
    {
        // Both the transport result and the server's payload must be OK.
        if (!response.IsOk || !response.ResponseData.IsOk)
        {
            ShowErrorPopup();
            return;
        }

        var data = response.ResponseData.Matchmake;
        // Without matchmaking data the popup still closes, but no connection is made.
        if (data != null)
        {
            WelrenexNetworkManager.ConnectToGameServer(data.ServerUrl, data.Port, data.GameSessionId, data.PlayerSessionId);
        }

        Close();
    }

    private static void ShowErrorPopup()
    {
        // With no close button, confirming is the only way out, and it calls
        // Scenes.ReturnToPeloaderScene.
        MonoSingleton<PopupManager>.instance.ShowPopup(new BasicTextPopupRequest("Failed to join squad", "Something went wrong joining friend's squad, press OK to return to lobby.", PopupButtonType.Confirm, "failed join squad in game")
        {
            HasCloseButton = false,
            ConfirmClickedCallback = a => { Scenes.ReturnToPeloaderScene(); }
        });
    }
}
