using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Cobra.Scripts.UI.Store
{
    /// <summary>
    /// One section of the store: its title and a card for each item of its group; the subclass lays the cards out.
    /// </summary>
    public abstract class BaseStoreItemsGroupView : MonoBehaviour
    {
        [Tooltip("Group title")] [SerializeField]
        private TextMeshProUGUI _groupTitleText;

        [Tooltip("Transform of the group title, where scrolling to this group stops")] [SerializeField]
        private Transform _groupTitleTransform;

        [Tooltip("Card prefab of ability items")] [SerializeField]
        private BaseStoreItemView _abilityItemPrefab;

        [Tooltip("Card prefab of chest items")] [SerializeField]
        private BaseStoreItemView _chestItemPrefab;

        [Tooltip("Card prefab of coins items")] [SerializeField]
        private BaseStoreItemView _coinsItemPrefab;

        [Tooltip("Card prefab of gems items")] [SerializeField]
        private BaseStoreItemView _gemsItemPrefab;

        /// <summary>
        /// Set when an item's card could not be made; the store then leaves the group out.
        /// </summary>
        public bool HasErrors { get; protected set; }

        public Transform GroupTitleTransform { get { return _groupTitleTransform; } }

        public void ApplyModel(StoreItemsGroupModel groupModel)
        {
            HasErrors = false;
            _groupTitleText.text = groupModel.Title;
            DisplayItems(groupModel.Items);
        }

        protected abstract void DisplayItems(IList<BaseStoreItemModel> items);

        /// <summary>
        /// A new card for an item of the type under the parent; null, with an error, for a type without a card.
        /// </summary>
        protected BaseStoreItemView InstantiateStoreItem(Transform parent, StoreItemType itemType)
        {
            var prefab = GetItemPrefab(itemType);
            if (prefab == null)
            {
                Debug.LogErrorFormat("No store card for items of type {0}", itemType);
                return null;
            }
            return Instantiate(prefab, parent, false);
        }

        private BaseStoreItemView GetItemPrefab(StoreItemType itemType)
        {
            switch (itemType)
            {
                case StoreItemType.Ability:
                    return _abilityItemPrefab;
                case StoreItemType.Chest:
                    return _chestItemPrefab;
                case StoreItemType.Coins:
                    return _coinsItemPrefab;
                case StoreItemType.Gems:
                    return _gemsItemPrefab;
                default:
                    return null;
            }
        }
    }
}
