/*
 * Builds four item groups from the login response: the ability group from the special offers'
 * packages, and the chest, gems and coins groups from their stores, with each package turned into
 * its item model. Every item's purchase request is routed through one handler to
 * ItemPurchaseRequested, so listeners subscribe once on the model rather than per item. The groups
 * are made once, here, and the Refresh methods call RefreshData on those same groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Networking.Meta.Responses;
using Cobra.Scripts.UI.Store.DataTypes;

namespace Cobra.Scripts.UI.Store
{
	/// <summary>
	/// The store's items, grouped by type, from the packages the login response lists; a purchase asked for on
	/// any item is raised as ItemPurchaseRequested.
	/// </summary>
	public class StoreModel
	{
		public event Action<StorePackagePurchaseRequest> ItemPurchaseRequested;

		public StoreModel(LoginResponse loginResponse)
		{
			// A missing special offers store gives null here, which CreateGroup turns into an
			// empty group.
			var specialOffers = loginResponse.SpecialOffersStore == null ? null : loginResponse.SpecialOffersStore.Packages;

			AbilitiesStore = CreateGroup("Special offers", StoreItemType.Ability, specialOffers, package => new StoreAbilityItemModel(package));
			ChestsStore = CreateGroup("Chests", StoreItemType.Chest, loginResponse.ChestsStore, package => new StoreChestItemModel(package));
			GemsStore = CreateGroup("Gems", StoreItemType.Gems, loginResponse.IapStore, package => new StoreGemsItemModel(package));
			CoinsStore = CreateGroup("Coins", StoreItemType.Coins, loginResponse.CoinsStore, package => new StoreCoinsItemModel(package));
		}

		public StoreItemsGroupModel AbilitiesStore { get; private set; }

		public StoreItemsGroupModel ChestsStore { get; private set; }

		public StoreItemsGroupModel GemsStore { get; private set; }

		public StoreItemsGroupModel CoinsStore { get; private set; }

		public void RefreshAllStores()
		{
			AbilitiesStore.RefreshData();
			ChestsStore.RefreshData();
			GemsStore.RefreshData();
			CoinsStore.RefreshData();
		}

		public void RefreshAbilityItems()
		{
			AbilitiesStore.RefreshData();
		}

		public void RefreshChestItems()
		{
			ChestsStore.RefreshData();
		}

		private StoreItemsGroupModel CreateGroup<TPackage>(string title, StoreItemType itemsType, TPackage[] packages,
			Func<TPackage, BaseStoreItemModel> createItem) where TPackage : BaseStorePackageData
		{
			// Missing packages make an empty group, and items keep the packages' order.
			var items = (packages ?? new TPackage[0]).Select(createItem).ToList();
			foreach (var item in items)
			{
				item.SetPurchaseRequestHandler(OnItemPurchaseRequested);
			}
			return new StoreItemsGroupModel(title, itemsType, items);
		}

		private void OnItemPurchaseRequested(StorePackagePurchaseRequest request)
		{
			ItemPurchaseRequested.SafeInvoke(request);
		}
	}
}
