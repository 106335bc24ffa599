/*
 * Supplies the friends scroll list with its rows. It holds the friend requests and the connected
 * friends, sorting connected friends by status and then by rank, both descending. It exposes them
 * as one combined sequence in which requests come first. The list reads Count and the item size,
 * then calls CreateItem for each index it needs, which takes a row from a shared pool and binds it
 * to the entry at that index. DisposeItem hands the row back to the pool.
 */
using System.Linq;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Utils.ObjectPool;
using MideRel.UI.DynamicScrollList;

namespace Assets.Scripts.UI.Social
{
    public class FriendRowListProvider : IDynamicListProvider<FriendRowElement>
    {
        private readonly FriendRowElement _prefab;
        private readonly ConnectedFriendData[] _connectedFriendsData;
        private readonly FriendRequestData[] _friendRequestsData;
        private readonly ObjectPool<FriendRowElement> _rowPool;
        
        /// <summary>
        /// Maps a flat list index onto the two arrays, requests first. With 2 requests and 3
        /// friends, index 1 returns request 1, and index 3 becomes 3 - 2 = 1 and returns friend 1.
        /// Index 5 or above returns null, which Bind logs as an error.
        /// </summary>
        private BaseFriendData this[int index]
        {
            get
            {
                if (_friendRequestsData != null)
                {
                    if (index < _friendRequestsData.Length)
                    {
                        return _friendRequestsData[index];
                    }

                    index -= _friendRequestsData.Length;
                }

                if (_connectedFriendsData != null && index < _connectedFriendsData.Length)
                {
                    return _connectedFriendsData[index];
                }

                return null;
            }
        }

        public int Count
        {
            get
            {
                // A null array counts as empty, so a provider built with both arrays null reports
                // 0 rows.
                int length = 0;

                if (_connectedFriendsData != null)
                {
                    length += _connectedFriendsData.Length;
                }

                if (_friendRequestsData != null)
                {
                    length += _friendRequestsData.Length;
                }

                return length;
            }
        }

        /// <summary>
        /// Row size is read from the prefab's rect, so every row is laid out at the prefab's height
        /// and width.
        /// </summary>
        public float ItemHeight => _prefab.RectTransform.rect.height;
        public float ItemWidth => _prefab.RectTransform.rect.width;

        public FriendRowListProvider(FriendRowElement prefab, ConnectedFriendData[] connectedFriendsData, FriendRequestData[] friendRequestsData)
        {
            _prefab = prefab;
            // ToArray stores a sorted copy. The request array is kept as passed in and in its
            // given order.
            _connectedFriendsData = connectedFriendsData?.OrderByDescending(data => data.Status).ThenByDescending(data => data.Rank).ToArray();
            _friendRequestsData = friendRequestsData;
            
            _rowPool = ObjectPool<FriendRowElement>.GetOrCreatePool(prefab, 0, 0, true);
        }

        public FriendRowElement CreateItem(int index)
        {
            FriendRowElement friendRowElement = _rowPool.Get();
            friendRowElement.Bind(this[index]);
            return friendRowElement;
        }

        public void DisposeItem(FriendRowElement item)
        {
            item.Recycle();
        }
    }
}
