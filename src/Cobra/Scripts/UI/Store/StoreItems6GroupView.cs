/*
 * Lays out a store group in two rows: items 0 to 2 go under the first row parent and every later
 * item under the second, each view indexed by its model's Id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Cobra.Scripts.UI.Store
{
    public class StoreItems6GroupView : BaseStoreItemsGroupView
    {
        [Tooltip("Parent for elements sitting in first row")] [SerializeField]
        private RectTransform _row1ParentTransform;

        [Tooltip("Parent for elements sitting in second row")] [SerializeField]
        private RectTransform _row2ParentTransform;

        private IDictionary<string, BaseStoreItemView> _itemViews = new Dictionary<string, BaseStoreItemView>();

        protected override void DisplayItems(IList<BaseStoreItemModel> items)
        {
            _itemViews.Clear();

            for (var i = 0; i < items.Count; i++)
            {
                // Example: with six items, indices 0, 1 and 2 give layoutIndex 0 (row 1), and 3, 4
                // and 5 give 1 (row 2); a seventh item would also land in row 2.
                var layoutIndex = i >= 3 ? 1 : 0;
                var parent = layoutIndex == 0 ? _row1ParentTransform : _row2ParentTransform;

                var itemModel = items[i];
                var itemView = InstantiateStoreItem(parent, itemModel.ItemType);

                // A failed view sets HasErrors and stops the loop, which leads StoreScreenView to
                // destroy the group.
                if (itemView == null)
                {
                    HasErrors = true;
                    break;
                }

                itemView.ApplyModel(itemModel);
                _itemViews.Add(itemModel.Id, itemView);
            }
        }
    }
}
