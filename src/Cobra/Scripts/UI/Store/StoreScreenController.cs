/*
 * Drives the store screen, from a purchase request through to the updated balance. The model
 * raises ItemPurchaseRequested. The controller checks the player's balance, shows a confirmation
 * popup for coins and chests, and sends the purchase through StoreManager according to the item
 * type. The redeem event handlers then store the server's player data and start a flying-currency
 * animation. The first particle that arrives starts a running balance counter, and when the
 * counter ends the new player data is applied and the stores are refreshed.
 * _purchasePackageRequest and _newPlayerData carry state between these callbacks. Event
 * subscriptions are made in the constructor and OnViewStarted and removed in OnViewDestroyed.
 */
using Types;
using System;
using System.Collections.Generic;
using Analytics.Events.Objects;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Chests;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Tutorial;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.UI.PromotionalPopup;
using Cobra.Scripts.UI.Leaderboards;
using Cobra.Scripts.UI.Store.DataTypes;
using MideRel.Billing.BillingEventArgs;
using MideRel.Billing.Misc;
using MideRel.Billing.ProductObject;
using UnityEngine;

namespace Cobra.Scripts.UI.Store
{
	public class StoreScreenController : BaseScreenController
	{
		private List<StoreProductDetails> _billingProducts;

		/// <summary>
		/// Set on each purchase request. The redeem handlers and the first-particle handler read it
		/// for the item type, currency and launch position.
		/// </summary>
		private StorePackagePurchaseRequest _purchasePackageRequest;
		/// <summary>
		/// Player data from the last valid redeem response. It is normally applied to the client
		/// only when the balance counter finishes, so the counter can run from the old value to
		/// this one.
		/// </summary>
		private PlayerData _newPlayerData;

		public StoreModel Model { get; private set; }

		private StoreScreenView View { get; set; }
		
		private BalanceUI BalanceUi { get { return MonoSingleton<MetaTopBarUIManager>.instance.BalanceUi; } }

		/// <summary>
		/// Subscribes to StoreManager events as soon as the controller is built and creates the
		/// model from the login response. Gems items are priced from the billing products already
		/// known; a product list that arrives later goes through OnBillingProductListUpdated.
		/// </summary>
		public StoreScreenController(StoreScreenView view)
			: base(view)
		{
			View = view;

			StoreManager.BillingManager.ProductListUpdatedEvent += OnBillingProductListUpdated;
			StoreManager.InnerStorePackageRedeemed += OnInnerStorePackageRedeemed;
			StoreManager.IapPackageRedeemed += OnExternalStorePackageRedeemed;
			StoreManager.InnerPackageRedeemError += OnInnerPackageRedeemError;
			StoreManager.IapPackageRedeemError += OnIapPackageRedeemError;
				
			Model = new StoreModel(MetaServerWrapper.LoginResponse);

			SetupGemsItems(StoreManager.BillingManager.AvailableProducts);
		}

		/// <summary>
		/// The view is bound to the model but starts hidden, and is shown only when a meta screen
		/// change selects the store screen.
		/// </summary>
		protected override void OnViewStarted()
		{
			base.OnViewStarted();

			View.ApplyModel(Model);
			Model.ItemPurchaseRequested += OnItemPurchaseRequested;

			View.Hide();
			MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeMetaScreen;
			MonoSingleton<MetaTopBarUIManager>.instance.ScrollToShopRequested += OnScrollToShopRequested;

			PlayerMetaStateClientManager.ClientInstance.SpecialOffersStoreDataUpdated += OnSpecialOffersStoreDataUpdated;

            // Each particle that arrives makes the matching balance icon bump.
            View.FlyingCoinsAnimator.ElementReachedTarget += OnFlyingCoinReachedTarget;
            View.FlyingGemsAnimator.ElementReachedTarget += OnFlyingGemReachedTarget;
            // Both animators raise the first-arrival event, which starts the running balance for
            // coins and gems alike.
            View.FlyingCoinsAnimator.FirstTimeReachedTarget += OnFirstFlyingCurrencyParticleReachedTarget;
            View.FlyingGemsAnimator.FirstTimeReachedTarget += OnFirstFlyingCurrencyParticleReachedTarget;
		}

        /// <summary>
        /// The client player data still holds the old balance here, so the counter runs from old to
        /// new. For example, with Cash at 100 and the response at 600, the counter goes from 100 to
        /// 600 over the flight duration. Item types other than Coins and Gems start no counter.
        /// </summary>
        private void OnFirstFlyingCurrencyParticleReachedTarget()
        {

            StoreItemType itemType = _purchasePackageRequest.ItemModel.ItemType;

            switch (itemType)
            {
                case StoreItemType.Coins:
                    AnimateCoinsBalanceRuningText(_newPlayerData.Cash, OnRuningBalanceAnimationEnd);
                    break;
                case StoreItemType.Gems:
                    AnimateGemsBalanceRunningText(_newPlayerData.Gems, OnRuningBalanceAnimationEnd);
                    break;
            }

        }

        private void OnFlyingCoinReachedTarget()
	    {
	        BalanceUi.PlayCoinIconBump();
	    }

        private void OnFlyingGemReachedTarget()
        {
            BalanceUi.PlayGemIconBump();
        }


		private void OnScrollToShopRequested(StoreItemType storeType)
		{
			View.ScrollToShopType(storeType);
		}

		/// <summary>
		/// The singleton and billing manager checks keep teardown from failing when those objects
		/// are already gone.
		/// </summary>
		protected override void OnViewDestroyed()
		{
			base.OnViewDestroyed();

			if (MonoSingleton<MetaTopBarUIManager>.instance != null)
			{
				MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeMetaScreen;
				MonoSingleton<MetaTopBarUIManager>.instance.ScrollToShopRequested -= OnScrollToShopRequested;
			}

			if (PlayerMetaStateClientManager.ClientInstance != null)
			{
				PlayerMetaStateClientManager.ClientInstance.SpecialOffersStoreDataUpdated -= OnSpecialOffersStoreDataUpdated;
			}
			
			if (StoreManager.BillingManager != null)
			{
				StoreManager.BillingManager.ProductListUpdatedEvent -= OnBillingProductListUpdated;
			}
			
			StoreManager.InnerStorePackageRedeemed -= OnInnerStorePackageRedeemed;
			StoreManager.InnerPackageRedeemError -= OnInnerPackageRedeemError;
			StoreManager.IapPackageRedeemed -= OnExternalStorePackageRedeemed;
			StoreManager.IapPackageRedeemError -= OnIapPackageRedeemError;

			if (Model != null)
			{
				Model.ItemPurchaseRequested -= OnItemPurchaseRequested;
			}
		}

		/// <summary>
		/// Each time the store opens, ability and chest items are refreshed. The tutorial flag and
		/// the target section are passed to the view.
		/// </summary>
		private void OnChangeMetaScreen(MetaScreenType metaScreenType, TriggeredByData triggeredByData, ScreenNavigationData navigationData)
		{
			StoreItemType navigateToStore = GetNavigateToStore(navigationData);
			
			if (metaScreenType == MetaScreenType.StoreScreen)
			{	
				if (Model != null)
				{
					Model.RefreshAbilityItems();
					Model.RefreshChestItems();
				}
					
				View.Show(TutorialFlowManager.IsTutorialActive, navigateToStore);
			}
			else
			{
				View.Hide();
			}
		}

		/// <summary>
		/// Chooses the store section to scroll to. A promo popup maps CoinStore to Coins, GemsStore
		/// to Gems and SpecialOffersStore to Ability; any other redirection gives None. Other
		/// triggers must carry BaseOpenStoreNavigationData, whose StoreTypeToOpen is used;
		/// otherwise the result is None.
		/// </summary>
		private StoreItemType GetNavigateToStore(ScreenNavigationData navigationData)
		{
			StoreItemType navigateToStore = StoreItemType.None;

			if (navigationData == null)
			{
				return navigateToStore;
			}
			
			if (navigationData.Trigger == NavigationTrigger.PromoPopup)
			{
				PromoPopupNavigationData promoPopupNavigationData = navigationData as PromoPopupNavigationData;
				if (promoPopupNavigationData == null)
				{
					return navigateToStore;
				}

				switch (promoPopupNavigationData.TargetRedirection)
				{
					case InGameRedirectionType.CoinStore:
						return StoreItemType.Coins;
					case InGameRedirectionType.GemsStore:
						return StoreItemType.Gems;
					case InGameRedirectionType.SpecialOffersStore:
						return StoreItemType.Ability;
				}
			}
			else
			{
				BaseOpenStoreNavigationData baseOpenStoreNavigationData = navigationData as BaseOpenStoreNavigationData;
				if (baseOpenStoreNavigationData == null)
				{
					return navigateToStore;
				}

				return baseOpenStoreNavigationData.StoreTypeToOpen;
			}
			
			return navigateToStore;
		}

		private void OnItemPurchaseRequested(StorePackagePurchaseRequest purchaseRequest)
		{
			if (purchaseRequest == null)
			{
				Debug.LogError("Can't purchase item. Received item is null");
				return;
			}
			
			_purchasePackageRequest = purchaseRequest;
			BaseStoreItemModel purchasedModel = _purchasePackageRequest.ItemModel;
		
			// The balance is checked against the live client value before any popup shows, so a
			// player who can't pay sees the not-enough popup instead of a confirmation.
			if (!HasEnoughResource(purchasedModel.CurrencyType, purchasedModel.Price))
			{
				ShowHasNotEnoughResourcePopup(purchasedModel.CurrencyType);
				return;
			}

			if (_purchasePackageRequest.ItemModel.ItemType == StoreItemType.Ability)
			{
				// No Need for popup confirmation when that's ability
				ContinuePurchaseItem(purchasedModel);
				return;
			}
			
			// Coins and chests wait for the popup's confirm callback. Gems and any other type fall
			// through to an immediate purchase.
			if (purchasedModel.ItemType == StoreItemType.Coins)
			{
				View.ConfirmCoinsPurchasePopup.Show(purchasedModel.Amount, purchasedModel.Price, () => ContinuePurchaseItem(purchasedModel));
				return;
			}
			
			if (purchasedModel.ItemType == StoreItemType.Chest)
			{
				// The cast assumes every Chest item is a StoreChestItemModel; any other class
				// would throw here.
				StoreChestItemModel chestItemModel = (StoreChestItemModel) purchasedModel;
				View.GetChestPopup.Show(chestItemModel, () => ContinuePurchaseItem(purchasedModel));
				return;
			}
			
			ContinuePurchaseItem(purchasedModel);
		}

		/// <summary>
		/// Dispatches on the item type and casts to the matching model class. A type with no case,
		/// such as None, does nothing.
		/// </summary>
		private void ContinuePurchaseItem(BaseStoreItemModel itemForPurchase)
		{
			if (itemForPurchase == null)
			{
				return;
			}
			
			switch (itemForPurchase.ItemType)
			{
				case StoreItemType.Gems:
					StoreGemsItemModel gemsItemModel = (StoreGemsItemModel) itemForPurchase;
					TryPurchaseGems(gemsItemModel);
					break;
				
				case StoreItemType.Ability:
					StoreAbilityItemModel abilityItemModel = (StoreAbilityItemModel) itemForPurchase;
					TryPurchaseAbilityUpdate(abilityItemModel);
					break;
				case StoreItemType.Coins:
					StoreCoinsItemModel coinsItemModel = (StoreCoinsItemModel) itemForPurchase;
					TryPurchaseCoins(coinsItemModel);
					break;
					
				case StoreItemType.Chest:
					StoreChestItemModel chestItemModel = (StoreChestItemModel) itemForPurchase;
					TryPurchaseChest(chestItemModel);
					break;
			};
		}

		/// <summary>
		/// Gems are bought through in-app billing by item Id. The outcome arrives through
		/// IapPackageRedeemed or IapPackageRedeemError.
		/// </summary>
		private void TryPurchaseGems(StoreGemsItemModel gemsItemModel)
		{
			StoreManager.IapPurchase(gemsItemModel.Id, TriggeredByType.Store);
		}
		
		/// <summary>
		/// Coins and chests use the same internal purchase call, differing only in the boolean
		/// flag. Their outcome is handled by OnInnerStorePackageRedeemed or
		/// OnInnerPackageRedeemError.
		/// </summary>
		private void TryPurchaseCoins(StoreCoinsItemModel coinsItemModel)
		{
			StoreManager.InternalPurchase(coinsItemModel.SourceServerPackage, false, TriggeredByType.Store);
		}

		private void TryPurchaseChest(StoreChestItemModel chestItemModel)
		{
			StoreManager.InternalPurchase(chestItemModel.SourceServerPackage, true, TriggeredByType.Store);
		}

		private void TryPurchaseAbilityUpdate(StoreAbilityItemModel abilityItemModel)
		{
			StoreManager.InternalSpecialOfferPurchase(abilityItemModel.SourceServerPackage, true, TriggeredByType.Store);
		}

		/// <summary>
		/// Iap and any unlisted currency always pass, so only Cash and Gems are checked. For
		/// example, Cash 90 against a price of 100 returns false.
		/// </summary>
		private bool HasEnoughResource(StoreItemCurrencyType currencyType, float requiredAmount)
		{	
			switch (currencyType)
			{
				case StoreItemCurrencyType.Cash:
					return PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash >= requiredAmount;
					
				case StoreItemCurrencyType.Gems:
					return PlayerMetaStateClientManager.ClientInstance.PlayerData.Gems >= requiredAmount;

				case StoreItemCurrencyType.Iap:
					return true;
			}

			return true;
		}

		/// <summary>
		/// Builds the wording from the lowercased enum name, so Cash gives "Not enough cash!". On
		/// confirm, Cash scrolls to the coins section and Gems to the gems section; other
		/// currencies don't scroll.
		/// </summary>
		private void ShowHasNotEnoughResourcePopup(StoreItemCurrencyType currencyType)
		{
			string title = string.Format("Not enough {0}!", currencyType.ToString().ToLower());
			string bodyText = string.Format("You ran out of {0}, visit the shop to get more", currencyType.ToString().ToLower());

			View.NotEnoughResourcePopup.Show(title, bodyText, delegate()
			{
				switch(currencyType)
				{
					case StoreItemCurrencyType.Cash:
						View.ScrollToShopType(StoreItemType.Coins);
					break;
					
					case StoreItemCurrencyType.Gems:
						View.ScrollToShopType(StoreItemType.Gems);
					break;
				}
			});
		}

		private void OnSpecialOffersStoreDataUpdated(SpecialOffersStoreData specialOfferData)
		{
			
		}

		private void OnBillingProductListUpdated(ProductListUpdatedEventArgs e)
		{
			SetupGemsItems(e.StoreProductDetailList);
		}

		/// <summary>
		/// Matches each billing product to a gems item by product id against ExternalId and gives
		/// that item the store's price, currency code and formatted price. Products with no
		/// matching item are logged and skipped; a null list only logs a warning.
		/// </summary>
		private void SetupGemsItems(List<StoreProductDetails> availableProducts)
		{
			if (availableProducts == null)
			{
				Debug.LogWarning("Got a null list of products");
				return;
			}

			for (int x = 0; x < availableProducts.Count; x++)
			{
				StoreProductDetails product = availableProducts[x];
				
				StoreGemsItemModel gemsItem = Model.GemsStore.GetItemByExternalId(product.ProductId) as StoreGemsItemModel;
				if (gemsItem == null)
				{
					Debug.LogErrorFormat("GemsStore does not contain a product for ExternalCode: {0}", product.ProductId);
					continue;
				}
				
				gemsItem.SetExternalStorePrice(product.Price, product.PriceCurrencyCode, product.FormattedPrice);
			}
		}

		/// <summary>
		/// The stores are refreshed before the response is checked, so they update even when the
		/// response is invalid. With no pending request, the player data is applied at once and no
		/// animation plays. Otherwise it is applied later, by OnRuningBalanceAnimationEnd.
		/// </summary>
		private void OnExternalStorePackageRedeemed(ProcessTransactionResponse response)
		{
			Model.RefreshAllStores();

			if (response == null || !response.IsOk)
			{
				Debug.LogError("Store::External Package Redeemed: response is invalid");
				return;
			}

			_newPlayerData = response.PlayerData;
			
			if (_purchasePackageRequest == null)
			{
				if (_newPlayerData != null)
				{
					PlayerMetaStateClientManager.ClientInstance.UpdatePlayerData(_newPlayerData);
					return;
				}
					
				Debug.LogError("Store::External Package Redeemed: purchase package request isn't set");
				return;
			}
			
			PlaySuccessPurchaseAnimation(_purchasePackageRequest.ViewPosition, _purchasePackageRequest.ItemModel.ItemType);
		}


		/// <summary>
		/// Handles internal-currency purchases that succeeded on the server. Without a pending
		/// request, the data is applied at once and an error is still logged.
		/// </summary>
		private void OnInnerStorePackageRedeemed(InternalStorePackageData internalStorePackageData, BuyInnerPackageResponse response, TriggeredByData triggeredByData)
		{
			if (response == null || !response.IsOk)
			{
				Debug.LogError("Store::Inner Package Redeemed: response is invalid");
				return;
			}

			_newPlayerData = response.PlayerData;

			if (_purchasePackageRequest == null)
			{
				Model.RefreshAllStores();

				if (_newPlayerData != null)
				{
					PlayerMetaStateClientManager.ClientInstance.UpdatePlayerData(_newPlayerData);
				}
					
				Debug.LogError("Store::Inner Package Redeemed: purchase package request isn't set");
				return;
			}

			// Only the spent currency is updated right away, so the cost shows immediately while
			// the received currency counts up through the animation. For example, buying coins
			// with gems sets Gems to the new value now, while Cash is counted up later.
			switch (_purchasePackageRequest.ItemModel.CurrencyType)
			{
				case StoreItemCurrencyType.Gems:
					PlayerMetaStateClientManager.ClientInstance.PlayerData.Gems = _newPlayerData.Gems;
					break;
					
				case StoreItemCurrencyType.Cash:
					PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash = _newPlayerData.Cash;
					break;
			}

			// For abilities, the abilities store is refreshed and the item takes its next price
			// from the response.
			if (_purchasePackageRequest.ItemModel.ItemType == StoreItemType.Ability)
			{
				Model.AbilitiesStore.RefreshData();
				_purchasePackageRequest.ItemModel.SetNewPrice(response.NewPrice);
			}
			
			if (_purchasePackageRequest.ItemModel.ItemType == StoreItemType.Chest)
			{
				// Chests play no flying currency animation: the lobby's purchase handler shows the unlock UI.
				Model.RefreshAllStores();
				return;
			}
			
			PlaySuccessPurchaseAnimation(_purchasePackageRequest.ViewPosition, _purchasePackageRequest.ItemModel.ItemType);
		}

		private void OnInnerPackageRedeemError()
		{
			// show error popup
			
			BasicTextPopupRequest request = new BasicTextPopupRequest(
				"Redeem package error",
				"Error has occured. Please retry redeem the package",
				PopupButtonType.Confirm,
				"Redeem package error"
				);
			
			MonoSingleton<PopupManager>.instance.ShowPopup(request);
		}
		
		/// <summary>
		/// A purchase the player cancels shows no popup; every other failure state shows the error
		/// popup.
		/// </summary>
		private void OnIapPackageRedeemError(PurchaseProgressStateType purchaseState)
		{
			if(purchaseState == PurchaseProgressStateType.PurchaseCanceled)
			{
				return;
			}
			
			BasicTextPopupRequest request = new BasicTextPopupRequest(
				"Redeem package error",
				"Error has occured. Please retry redeem the package",
				PopupButtonType.Confirm,
				"Redeem package error"
			);
				
			MonoSingleton<PopupManager>.instance.ShowPopup(request);
		}

		/// <summary>
		/// Rescales screen positions by reference resolution over screen size, then converts them
		/// to world points through the animation camera, with z set to the animation depth. For
		/// example, a 1080x1920 reference on a 540x960 screen gives factors of 2, so (100, 200)
		/// becomes (200, 400). Only Coins and Gems play an animation.
		/// </summary>
		private void PlaySuccessPurchaseAnimation(Vector3 viewPosition, StoreItemType storeItemType)
		{
			float xResolutionFactor = View.AnimationCanvasScaler.referenceResolution.x / Screen.width;
			float yResolutionFactor = View.AnimationCanvasScaler.referenceResolution.y / Screen.height;

			Vector3 resolutionFactorScale = new Vector3(xResolutionFactor, yResolutionFactor, 1f);
			
			Vector3 viewWorldPosition = viewPosition;
			viewWorldPosition.Scale(resolutionFactorScale);
			viewWorldPosition.z = View.AnimationDepth;

			Vector3 coinsCurrencyIconPosition = BalanceUi.CoinsCurrencyIconRectTransform.transform.position;
			coinsCurrencyIconPosition.Scale(resolutionFactorScale);
			coinsCurrencyIconPosition.z = View.AnimationDepth;
			
			Vector3 gemsCurrencyIconPosition = BalanceUi.GemsCurrencyIconRectTransform.transform.position;
			gemsCurrencyIconPosition.Scale(resolutionFactorScale);
			gemsCurrencyIconPosition.z = View.AnimationDepth;

			Vector3 flyingAnimationPositionFrom = View.FlyingAnimationsCamera.ScreenToWorldPoint(viewWorldPosition);
			switch (storeItemType)
			{
				case StoreItemType.Coins:
					Vector3 coinsBalanceAnimationPositioTo = View.FlyingAnimationsCamera.ScreenToWorldPoint(coinsCurrencyIconPosition);
					View.PlayFlyingCoinsAnimation(flyingAnimationPositionFrom, coinsBalanceAnimationPositioTo);
					break;
				
				case StoreItemType.Gems:
					Vector3 gemsBalanceAnimationPositioTo = View.FlyingAnimationsCamera.ScreenToWorldPoint(gemsCurrencyIconPosition);
					View.PlayFlyingGemsAnimation(flyingAnimationPositionFrom, gemsBalanceAnimationPositioTo);
					break;
			}
		}

		/// <summary>
		/// The duration comes from the particle count and delay, so the counter ends together with
		/// the particle flight. The start value is the client's current Cash, which hasn't been
		/// updated yet.
		/// </summary>
		private void AnimateCoinsBalanceRuningText(int toAmount, Action endCallback)
		{	
			int particlesAmount = View.FlyingCoinParticlesAmount;
			float particlesDelay = View.FlyingCoinsDelay;

			float animationDuration = View.FlyingCoinsAnimator.GetFlyingAnimationDurationForAmount(particlesAmount, particlesDelay);

			int fromAmount = PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash;
			
			BalanceUi.RunCoinsBallance(fromAmount, toAmount, animationDuration, endCallback);
		}
		
		/// <summary>
		/// Takes its duration from the gems animator settings and starts from the client's current
		/// Gems value, which hasn't been updated yet.
		/// </summary>
		private void AnimateGemsBalanceRunningText(int toAmount, Action endCallback)
		{	
			int particlesAmount = View.FlyingGemParticlesAmount;
			float particlesDelay = View.FlyingGemsDelay;

			float animationDuration = View.FlyingGemsAnimator.GetFlyingAnimationDurationForAmount(particlesAmount, particlesDelay);
			
			int fromAmount = PlayerMetaStateClientManager.ClientInstance.PlayerData.Gems;
			
			BalanceUi.RunCoinsBallance(fromAmount, toAmount, animationDuration, endCallback);
		}

		/// <summary>
		/// Applies the stored player data only after the counter ends, then refreshes the stores so
		/// affordability reflects the new balance.
		/// </summary>
		private void OnRuningBalanceAnimationEnd()
		{
			PlayerMetaStateClientManager.ClientInstance.UpdatePlayerData(_newPlayerData);

			Model.RefreshAllStores();
		}
	}
}
