using System.Collections.Generic;
using System.Linq;

namespace Cobra.Scripts.UI.Store
{
	/// <summary>
	/// One section of the store: the items of one type under a title.
	/// </summary>
	public class StoreItemsGroupModel
	{
		public StoreItemsGroupModel(string title, StoreItemType itemsType, IList<BaseStoreItemModel> items)
		{
			Title = title;
			ItemsType = itemsType;
			Items = items;
		}

		public string Title { get; private set; }

		public StoreItemType ItemsType { get; private set; }

		public IList<BaseStoreItemModel> Items { get; private set; }

		/// <summary>
		/// The item the platform store knows by this product id, or null.
		/// </summary>
		public BaseStoreItemModel GetItemByExternalId(string externalId)
		{
			return Items.FirstOrDefault(item => item.ExternalId == externalId);
		}

		public void RefreshData()
		{
			foreach (var item in Items)
			{
				item.RefreshData();
			}
		}
	}
}
