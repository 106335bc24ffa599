/*
 * Holds the shared data of one store item built from a server package: its id, item type,
 * currency, amount, price and discount. A view calls RequestPurchase, which wraps the item and a
 * screen position in a purchase request and passes it to the handler stored earlier by
 * SetPurchaseRequestHandler. Subclasses raise ModelChanged through NotifyModelChanged.
 */
using System;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Cobra.Scripts.UI.Store.DataTypes;
using UnityEngine;

namespace Cobra.Scripts.UI.Store
{
	public abstract class BaseStoreItemModel
	{
		public event Action ModelChanged;
		
		public string Id { get; private set; }
		public StoreItemType ItemType { get; private set; }
		public StoreItemCurrencyType CurrencyType { get; private set; }
		public int Amount { get; private set; }
		public float Price { get; protected set; }
		public int Discount { get; private set; }

		public virtual string ExternalId { get; protected set; }

		public virtual bool HasEnoughResourceToBuy { get { return GetHasEnoughResourceToBuy(); } }
		
		protected Action<StorePackagePurchaseRequest> PurchaseRequestHandler;
		
		/// <summary>
		/// Amount is taken only from the package's first content entry, so the package must hold at
		/// least one item. The discount comes from the caller, not from the package.
		/// </summary>
		protected BaseStoreItemModel(BaseStorePackageData sourcePackageData, StoreItemType type, StoreItemCurrencyType currencyType, int discount)
		{
			BasePackageContentData packageContentData = sourcePackageData.Items[0];
    
			Id = sourcePackageData.Id;
			ItemType = type;
			CurrencyType = currencyType;
			
			Amount = packageContentData.Amount;
			Price = sourcePackageData.Price;
			Discount = discount;
		}
		
		public void SetPurchaseRequestHandler(Action<StorePackagePurchaseRequest> purchaseRequestHandler)
		{
			PurchaseRequestHandler = purchaseRequestHandler;
		}
		
		/// <summary>
		/// Call SetPurchaseRequestHandler first, because the request goes to whichever handler was
		/// stored there.
		/// </summary>
		public void RequestPurchase(Vector3 viewPosition)
		{
			StorePackagePurchaseRequest request = new StorePackagePurchaseRequest(this, viewPosition);
			PurchaseRequestHandler.SafeInvoke(request);
		}
		
		protected void NotifyModelChanged()
		{
			ModelChanged.SafeInvoke();
		}

		public virtual void RefreshData() { }
		
		/// <summary>
		/// Compares the live client balance with Price. Any currency other than Gems or Cash counts
		/// as affordable. For example, 40 gems against a price of 50 gives false.
		/// </summary>
		private bool GetHasEnoughResourceToBuy()
		{
			bool hasEnoughResourceToBuy = true;
			
			switch (CurrencyType)
			{
				case StoreItemCurrencyType.Gems:
					hasEnoughResourceToBuy = (PlayerMetaStateClientManager.ClientInstance.PlayerData.Gems >= Price);
					break;

				case StoreItemCurrencyType.Cash:
					hasEnoughResourceToBuy = (PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash >= Price);
					break;
			}

			return hasEnoughResourceToBuy;
		}

		public virtual void SetNewPrice(float newPrice)
		{
			Price = newPrice;
		}
	}
}
