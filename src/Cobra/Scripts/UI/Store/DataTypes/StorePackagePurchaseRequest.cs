/*
 * Pairs an item model with the screen position its purchase animation starts from. The Vector2
 * parameter leaves z at zero.
 */
using UnityEngine;

namespace Cobra.Scripts.UI.Store.DataTypes
{
	public class StorePackagePurchaseRequest
	{
		public BaseStoreItemModel ItemModel { get; private set; }
		public Vector3 ViewPosition { get; private set; }
		
		public StorePackagePurchaseRequest(BaseStoreItemModel itemModel, Vector2 viewPosition)
		{
			ItemModel = itemModel;
			ViewPosition = viewPosition;
		}
	}
}
