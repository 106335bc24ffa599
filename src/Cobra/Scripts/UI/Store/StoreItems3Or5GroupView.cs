/*
 * Lays out a store group whose item views all sit under one parent, creating one view per model in
 * list order and indexing it by model Id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Cobra.Scripts.UI.Store
{
    public class StoreItems3Or5GroupView : BaseStoreItemsGroupView
    {
        [Tooltip("Parent for elements")] [SerializeField]
        private RectTransform _groupContentParentTransform;

        private IDictionary<string, BaseStoreItemView> _itemViews = new Dictionary<string, BaseStoreItemView>();

        protected override void DisplayItems(IList<BaseStoreItemModel> items)
        {
            _itemViews.Clear();

            foreach (var itemModel in items)
            {
                // On the first item whose view can't be created, HasErrors is set and the loop
                // stops. Views already made stay in place, and StoreScreenView destroys the whole
                // group when it sees HasErrors.
                var itemView = InstantiateStoreItem(_groupContentParentTransform, itemModel.ItemType);
                if (itemView == null)
                {
                    HasErrors = true;
                    break;
                }

                itemView.ApplyModel(itemModel);
                // Dictionary.Add throws if two models share an Id.
                _itemViews.Add(itemModel.Id, itemView);
            }
        }
    }
}
