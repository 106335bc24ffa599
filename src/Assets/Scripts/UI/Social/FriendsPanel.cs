/*
 * Shows the lobby's friends panel. Opening it requests the friends list from the meta server and
 * shows a loading object until the reply arrives. The reply then builds a new row provider for the
 * scroll list. The panel also keeps a delete-mode flag that connected-friend rows read and follow
 * through the DeleteModeChanged event. Disabling the panel turns delete mode off, and each frame
 * the scrollbar copies the list's position.
 */
using System;
using Assets.Scripts.Lobby;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Social;
using Assets.Scripts.Utils;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Social
{
    public class FriendsPanel : MonoSingleton<FriendsPanel>
    {
        [SerializeField]
        private FriendsDynamicScrollList _friendList;

        [SerializeField]
        private FriendRowElement _rowPrefab;

        [SerializeField]
        private Scrollbar _scrollbar;

        [SerializeField]
        private GameObject _noFriendsText;

        [SerializeField]
        private GameObject _loadingGameObject;

        [SerializeField, Header("Delete")]
        private Button _deleteFriendsButton;

        [SerializeField]
        private Sprite _deleteSprite;

        [SerializeField]
        private Sprite _doneSprite;

        public event Action<bool> DeleteModeChanged;
        
        public bool IsDeleteMode { get; private set; }
        
        private FriendRowListProvider _friendRowListProvider;

        private bool _isInit;

        public void Show()
        {
            gameObject.SetActive(true);
            RefreshFriends();
        }

        public void RefreshFriends()
        {
            SetLoading(isLoading: true);
            MetaServerWrapper.GetFriends(OnReceivedFriendsList);
        }

        /// <summary>
        /// Shows either the loading object or the list with its empty text, never both at once.
        /// </summary>
        private void SetLoading(bool isLoading)
        {
            _loadingGameObject.SetActive(isLoading);
            _noFriendsText.SetActive(!isLoading);
            _friendList.gameObject.SetActive(!isLoading);
        }

        private void OnReceivedFriendsList(Response<GetFriendsDataResponse> response)
        {
            // A failed call or a rejected reply returns before SetLoading(false), so the loading
            // object stays visible.
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                return;
            }
            SetLoading(isLoading: false);
            
            FriendRequestData[] friendRequests = response.ResponseData.FriendRequests;
            ConnectedFriendData[] friends = response.ResponseData.Friends;
            int friendCount = (friends?.Length ?? 0) + (friendRequests?.Length ?? 0);

            // Deleting applies only to connected friends, so pending requests alone leave the
            // trash button hidden.
            _deleteFriendsButton.gameObject.SetActive(friends != null && friends.Length > 0);
            _noFriendsText.SetActive(friendCount == 0);
            if (friendCount > 0)
            {
                // The handle shrinks as entries grow. For example, 6 entries give a size of 0.5,
                // and 2 entries give 1.5, which the scrollbar clamps to 1.
                _scrollbar.size = 3f / friendCount;
                Bind(friends, friendRequests);
            }
            else
            {
                _friendList.gameObject.SetActive(false);
                _noFriendsText.SetActive(true);
            }
            
            _isInit = true;
        }

        public void Bind(ConnectedFriendData[] connectedFriendsData, FriendRequestData[] friendRequestsData)
        {
            // A new provider is built for each reply, so the list shows the arrays and order from
            // the latest reply.
            _friendRowListProvider = new FriendRowListProvider(_rowPrefab, connectedFriendsData, friendRequestsData);
            _friendList.Setup(_friendRowListProvider);
        }

        public void OnInviteClicked()
        {
            // Sharing needs the invite URL from the login reply. If the reply, its social data or
            // the URL is missing, an error is logged and nothing is shared.
            if (MetaServerWrapper.LoginResponse == null ||
                MetaServerWrapper.LoginResponse.Social == null ||
                string.IsNullOrEmpty(MetaServerWrapper.LoginResponse.Social.InviteFriendUrl))
            {
                Debug.LogErrorFormat("Attempted to open invite with bad social parameters!");
                return;
            }

            Debug.LogWarning("Need to update text!");
            ShareGameManager.ShareMessage("Title", $"{MetaServerWrapper.LoginResponse.Social.InviteFriendUrl}\nBe my friend on Godzill.io!");
        }

        public void OnClickedTrash()
        {
            SetDeleteMode(isDeleteMode: !IsDeleteMode);
        }

        private void SetDeleteMode(bool isDeleteMode)
        {
            IsDeleteMode = isDeleteMode;
            // Rows bound to connected friends subscribe to this event and redraw themselves in or
            // out of delete mode.
            DeleteModeChanged.SafeInvoke(IsDeleteMode);
            _deleteFriendsButton.GetComponent<Image>().sprite = IsDeleteMode ? _doneSprite : _deleteSprite;
        }

        private void OnDisable()
        {
            // Closing the panel always leaves delete mode, so it reopens in normal mode and its
            // rows are told to redraw.
            SetDeleteMode(isDeleteMode: false);
        }

        private void Update()
        {
            // This is read every frame, so the scrollbar follows any movement of the list.
            _scrollbar.value = _friendList.Position01;
        }

        protected override void InternalInit() { }

        private void Start()
        {
            // The panel starts hidden; Show activates it and loads the list.
            gameObject.SetActive(false);
        }

        protected override void InternalOnDestroy() { }
    }
}
