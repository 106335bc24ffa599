/*
 * Drives one pooled row of the friends list, showing either a pending friend request or a
 * connected friend. Bind stores the entry and picks the layout. Connected-friend rows also
 * subscribe to the panel's DeleteModeChanged event and redraw when delete mode flips; ResetObject
 * unsubscribes when the row returns to the pool. The public button handlers send accept, ignore,
 * block, join, squad-invite or remove calls to the meta server. Their callbacks show popups for
 * failures and ask the panel to refresh, which rebuilds the list from the server.
 */
using System.Linq;
using Assets.Scripts.Lobby;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Social;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using MideRel.ServerComms.GameServerComms;
using MideRel.UI.DynamicScrollList;
using UnityEngine;
using UnityEngine.UI;

public class FriendRowElement : PoolableMonoBehaviour<FriendRowElement>, IDynamicListItem
{
    [SerializeField, Header("Shared Elements")]
    private TextAdapter _name;

    [SerializeField]
    private Image _background;

    [SerializeField, Header("Connected Friend")]
    private GameObject _rankContainer;

    [SerializeField]
    private Image _arenaImage;

    [SerializeField]
    private TextAdapter _rankText;

    [SerializeField]
    private TextAdapter _playerStatus;

    [SerializeField]
    private GameObject _connectedFriendButtonsContainer;

    [SerializeField]
    private Button _joinGameButton;

    [SerializeField]
    private Button _inviteSquadButton;

    [SerializeField]
    private FriendArenaImageData[] _arenaImageData;

    [SerializeField]
    private TextAdapter _arenaLevelText;

    [SerializeField]
    private Button _deleteFriendButton;

    [SerializeField, Header("Friend Request")]
    private GameObject _friendRequestContainer;

    [SerializeField, Header("Colors")]
    private Color _friendRequestBackground;

    [SerializeField]
    private Color _onlineFriend;

    [SerializeField]
    private Color _offlineFriend;

    [SerializeField]
    private Color _deleteFriend;

    /// <summary>
    /// This is the entry currently shown, read by the button handlers. It is null while the row
    /// sits in the pool.
    /// </summary>
    private BaseFriendData _friendData;

    public void Bind(BaseFriendData friendData)
    {
        if (friendData == null)
        {
            Debug.LogError("Attempted to bind null friend!");
            return;
        }

        _friendData = friendData;

        // Init data:
        _name.text = friendData.Name;

        // Population individual elements:
        if (friendData is ConnectedFriendData connectedFriendData)
        {
            // Removing before adding keeps a single subscription when a pooled row is bound again
            // without being reset.
            MonoSingleton<FriendsPanel>.instance.DeleteModeChanged -= OnDeleteModeChanged;
            MonoSingleton<FriendsPanel>.instance.DeleteModeChanged += OnDeleteModeChanged;
            ShowConnectedFriend(connectedFriendData);
        }
        else if (friendData is FriendRequestData friendRequestData)
        {
            ShowFriendRequest(friendRequestData);
        }
        else 
        {
            Debug.LogErrorFormat("FriendRowElement: Invalid BaseFriendData received - {0}", friendData);
        }
    }

    private void OnDeleteModeChanged(bool isDeleteMode)
    {
        // Only connected-friend rows subscribe, so this cast yields the bound connected friend.
        ShowConnectedFriend(_friendData as ConnectedFriendData);
    }

    /// <summary>
    /// Sets the visibility of every layout-specific element. A row reused from the other kind, or
    /// from an offline friend whose buttons were hidden, therefore starts from a known state.
    /// </summary>
    private void SetupView(bool isFriendRequest)
    {
        _rankContainer.SetActive(!isFriendRequest);
        _connectedFriendButtonsContainer.SetActive(!isFriendRequest);
        _playerStatus.gameObject.SetActive(!isFriendRequest);
        _deleteFriendButton.gameObject.SetActive(!isFriendRequest);

        _friendRequestContainer.SetActive(isFriendRequest);
    }

    private void ShowFriendRequest(FriendRequestData friendData)
    {
        SetupView(isFriendRequest: true);

        _background.color = _friendRequestBackground;
    }

    private void ShowConnectedFriend(ConnectedFriendData friendData)
    {
        SetupView(isFriendRequest: false);

        // The first entry whose MaxArena reaches the friend's arena wins, so the array must be
        // ordered by rising MaxArena. With entries for 3 and 6, arena 5 picks the second entry;
        // arena 7 matches none and the image is hidden.
        FriendArenaImageData arenaImageData = _arenaImageData.FirstOrDefault(imageData => imageData.MaxArena >= friendData.Arena);
        if (arenaImageData == null)
        {
            _arenaImage.gameObject.SetActive(false);
        }
        else
        {
            _arenaImage.gameObject.SetActive(true);
            _arenaImage.sprite = arenaImageData.ArenaSprite;
            _arenaLevelText.text = friendData.Arena.ToString();
        }

        // N0 formats with group separators and no decimals; for example, 12345 becomes 12,345
        // under an English culture.
        _rankText.text = _friendData.Rank.ToString("N0");

        ConnectedFriendData connectedFriendData = (ConnectedFriendData)_friendData;
        _playerStatus.text = StringUtil.InsertCharacterBeforeCaps(connectedFriendData.Status.ToString(), " ");
        
        // In delete mode, the delete colour and delete button replace the status colouring and
        // action buttons, so the rest of the method is skipped.
        if (TrySetDeleteFriendMode())
        {
            return;
        }

        if (connectedFriendData.Status == FriendConnectivityStatusType.Offline)
        {
            _connectedFriendButtonsContainer.SetActive(false);
            _background.color = _offlineFriend;
        }
        else
        {
            _background.color = _onlineFriend;
            // Invite is disabled for the InSquad status and join for the Online status; any other
            // non-offline status enables both buttons.
            _inviteSquadButton.interactable = connectedFriendData.Status != FriendConnectivityStatusType.InSquad;
            _joinGameButton.interactable = connectedFriendData.Status != FriendConnectivityStatusType.Online;
        }
    }

    private bool TrySetDeleteFriendMode()
    {
        // Unity's bool check of the singleton is false once the panel is destroyed, and the row is
        // then drawn in normal mode.
        if (!MonoSingleton<FriendsPanel>.instance)
        {
            return false;
        }

        if (MonoSingleton<FriendsPanel>.instance.IsDeleteMode)
        {
            _background.color = _deleteFriend;
            _connectedFriendButtonsContainer.SetActive(false);
            _deleteFriendButton.gameObject.SetActive(true);
            return true;
        }

        _deleteFriendButton.gameObject.SetActive(false);
        return false;
    }

    public void AcceptFriendRequest()
    {
        RespondToFriendRequest(FriendRequestActionType.Accept);
    }

    private void RespondToFriendRequest(FriendRequestActionType response)
    {
        // The bound entry's Id is sent with the chosen action, and a successful reply refreshes
        // the whole panel.
        MetaServerWrapper.RespondToFriendRequest(_friendData.Id, response, RespondToFriendRequestCallback);
    }

    public void RejectFriendRequest()
    {
        RespondToFriendRequest(FriendRequestActionType.Ignore);
    }

    public void BlockFriendRequest()
    {
        RespondToFriendRequest(FriendRequestActionType.Block);
    }

    private void RespondToFriendRequestCallback(Response<RespondFriendRequestResponse> response)
    {
        if (!response.IsOk || !response.ResponseData.IsOk)
        {
            return;
        }

        MonoSingleton<FriendsPanel>.instance.RefreshFriends();
    }

    public void JoinGame()
    {
        MetaServerWrapper.JoinFriendSession(_friendData.Id, JoinGameCallback);
    }

    private void JoinGameCallback(Response<JoinFriendResponse> response)
    {
        // A join goes ahead only when both the transport and the reply are OK and the reply
        // carries matchmake data. That data supplies the server address, port and session ids for
        // the game connection.
        if (response.IsOk && response.ResponseData.IsOk && response.ResponseData.Matchmake != null)
        {
            FriendMatchmakeData friendMatchmakeData = response.ResponseData.Matchmake;
            WelrenexNetworkManager.ConnectToGameServer(friendMatchmakeData.ServerUrl, friendMatchmakeData.Port, friendMatchmakeData.GameSessionId, friendMatchmakeData.PlayerSessionId);
        }
        else
        {
            // A transport-level failure gets a generic popup. The status code is read only once
            // the server has answered OK.
            if (response.ServerResponse.ResponseStatus != ResponseStatusType.Ok)
            {
                MonoSingleton<PopupManager>.instance.ShowPopup(new BasicTextPopupRequest("Failed to join friend", "Something went wrong, please try again later", PopupButtonType.Confirm, "Join friend failed"));
                return;
            }

            if (response.ResponseData.StatusCode == StatusCodeType.FriendInLobby)
            {
                // The friend is captured now because the popup callback and the invite's reply may
                // run after this row has been recycled and _friendData cleared.
                BaseFriendData friend = _friendData;
                var popupRequest = new BasicTextPopupRequest("Invite to squad?", $"{_friendData.Name} isn't playing right now.\nWould you like to invite him to play in a squad?", PopupButtonType.YesNo, "Join friend - in lobby")
                {
                    YesNoClickedCallback = (request, didClickYes) =>
                                           {
                                               if (!didClickYes)
                                               {
                                                   return;
                                               }

                                               InviteToSquad(friend);
                                           }
                };
                MonoSingleton<PopupManager>.instance.ShowPopup(popupRequest);
                // The list is refreshed right away, while the popup still waits for an answer.
                MonoSingleton<FriendsPanel>.instance.RefreshFriends();
            }
            else
            {
                string messageTerm;
                switch (response.ResponseData.StatusCode)
                {
                    case StatusCodeType.FriendIsOffline:
                        // For an offline friend, the list is refreshed as well as the popup being
                        // shown.
                        messageTerm = $"{_friendData.Name} has just left the game and is now offline";
                        MonoSingleton<FriendsPanel>.instance.RefreshFriends();
                        break;
                    case StatusCodeType.GameSessionFull:
                        messageTerm = "Game is full";
                        break;
                    default:
                        messageTerm = "Something went wrong, please try again later";
                        break;
                }

                BasicTextPopupRequest popupRequest = new BasicTextPopupRequest("Failed to join friend", messageTerm, PopupButtonType.Confirm, "Join friend failed");
                MonoSingleton<PopupManager>.instance.ShowPopup(popupRequest);
            }
        }
    }

    public void SendSquadInvite()
    {
        InviteToSquad(_friendData);
    }

    private void InviteToSquad(BaseFriendData friend)
    {
        // The friend is passed into the callback, so its reply uses the entry captured here rather
        // than whatever the row holds later.
        MetaServerWrapper.InviteFriendToSquad(friend.Id, response => InviteFriendToSquadCallback(response, friend));
    }

    public void OnClickRemove()
    {
        var popupRequest = new BasicTextPopupRequest("Remove friend", $"Are you sure you want to remove {_friendData.Name}?", PopupButtonType.YesNo, "Remove friend");
        popupRequest.YesNoClickedCallback = DeleteFriendYesNoClickedCallback;
        MonoSingleton<PopupManager>.instance.ShowPopup(popupRequest);
    }

    private void DeleteFriendYesNoClickedCallback(BasePopupRequest basePopupRequest, bool shouldDelete)
    {
        if (!shouldDelete)
        {
            return;
        }
        
        // Removing a friend is sent as a Block action through the friend-request call, and success
        // refreshes the list.
        MetaServerWrapper.RespondToFriendRequest(_friendData.Id, FriendRequestActionType.Block, DeleteFriendCallback);
    }

    private void DeleteFriendCallback(Response<RespondFriendRequestResponse> response)
    {
        if (!response.IsOk || !response.ResponseData.IsOk)
        {
            return;
        }

        MonoSingleton<FriendsPanel>.instance.RefreshFriends();
    }

    private void InviteFriendToSquadCallback(Response<InviteFriendToSquadResponse> response, BaseFriendData friend)
    {
        if (!response.IsOk || !response.ResponseData.IsOk)
        {
            // Transport failures end here with no popup; only server-side status codes produce
            // one.
            if (response.ServerResponse.ResponseStatus != ResponseStatusType.Ok)
            {
                return;
            }

            string responseMessage;
            switch (response.ResponseData.StatusCode)
            {
                case StatusCodeType.FriendIsOffline:
                    responseMessage = friend.Name + " went offline.";
                    break;
                case StatusCodeType.FriendInSquad:
                    responseMessage = friend.Name + " is already in a squad.";
                    break;
                case StatusCodeType.GeneralError:
                    responseMessage = "Sorry, something went wrong..";
                    break;
                default:
                    // Any status code other than these three throws, and no popup or refresh
                    // happens.
                    throw new System.ArgumentOutOfRangeException();
            }

            BasicTextPopupRequest popupRequest = new BasicTextPopupRequest("Failed to invite " + friend.Name, responseMessage, PopupButtonType.Confirm, "Failed to invite to squad");
            MonoSingleton<PopupManager>.instance.ShowPopup(popupRequest);
            MonoSingleton<FriendsPanel>.instance.RefreshFriends();
        }
        else
        {
            // On success, the panel is hidden and the lobby shows its waiting screen for this
            // friend, using the timeout the server returned.
            MonoSingleton<FriendsPanel>.instance.gameObject.SetActive(false);
            MonoSingleton<LobbyUI>.instance.WaitingCanvas.ShowWaitingForSquadInvite(friend.Id, response.ResponseData.Timeout);
        }
    }

    /// <summary>
    /// The background's rect serves as the row's rect for list layout.
    /// </summary>
    public RectTransform RectTransform => _background.rectTransform;
    public void OnListItemClick()
    {
    }

    protected override void ResetObject()
    {
        // Runs when the row returns to the pool. Unsubscribing here stops a pooled row from
        // redrawing on delete-mode changes while no entry is bound.
        MonoSingleton<FriendsPanel>.instance.DeleteModeChanged -= OnDeleteModeChanged;
        _friendData = null;
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // Unity's equality check reports null once the panel is destroyed, and unsubscribing is
        // skipped then.
        if (MonoSingleton<FriendsPanel>.instance != null)
        {
            MonoSingleton<FriendsPanel>.instance.DeleteModeChanged -= OnDeleteModeChanged;
        }
    }
}
