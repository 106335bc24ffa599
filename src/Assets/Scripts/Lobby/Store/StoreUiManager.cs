/*
 * Builds the lobby store from the login response, with one button per package in the IAP, coins,
 * chests and special-offer sections; each package is also registered with StoreManager. IAP prices
 * come from billing product details, either at once or when the billing product list updates.
 * Special-offer buttons are torn down and rebuilt whenever PlayerMetaStateClientManager reports
 * new special-offer data. The store container is shown or hidden as the top bar switches meta
 * screens.
 */
using Analytics.Events.Objects;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.UI.MetaTopBar;
using UnityEngine;
using MideRel.Billing.BillingEventArgs;
using MideRel.Billing.ProductObject;
using MideRel.Extensions;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Store
{
    public class StoreUiManager : MonoSingleton<StoreUiManager>
    {
        /// <summary>
        /// Static, and raised only when InternalInit finishes with a login response; the early
        /// return skips it.
        /// </summary>
        public static event Action Initialized;
        public event Action<bool> VisibilityChanged;

        [Header("Store Button Prefabs")]
        [SerializeField]
        private InternalStoreButton _internalStoreButtonPrefab;
        [SerializeField]
        private SpecialOfferStoreButton _specialOfferStoreButtonPrefab;
        [SerializeField]
        private IAPStoreButton _iapStoreButtonPrefab;

        [SerializeField]
        [Header("Nested Holders")]
        private GameObject _container;

        [SerializeField]
        private Transform _iapPurchaseButtonsContentHolder;
        [SerializeField]
        private Transform _coinsPurchaseButtonsContentHolder;
        [SerializeField]
        private Transform _chestsPurchaseButtonsContentHolder;
        [SerializeField]
        private Transform _specialOfferPurchaseButtonsContentHolder;

        [SerializeField]
        private StoreConfirmButton _confirmButton;

        [SerializeField]
        private SpecialOfferTimer _specialOfferTimer;

        /// <summary>
        /// Kept so prices can be written onto the IAP buttons when billing products arrive.
        /// </summary>
        private List<BaseStoreButton<IapStorePackageData>> _iapStoreButtonList;
        private List<BaseStoreButton<InternalStorePackageData>> _coinsStoreButtonList;
        private List<BaseStoreButton<InternalStorePackageData>> _chestsStoreButtonList;
        /// <summary>
        /// Kept so the special-offer buttons can be destroyed when new offer data arrives.
        /// </summary>
        private List<BaseStoreButton<InternalStorePackageData>> _specialOfferStoreButtonList;

        protected override void InternalInit()
        {
            // Subscribed before the login check, so screen switching still shows and hides the
            // container even when no buttons could be built.
            MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeInMetaScreen;

            var response = MetaServerWrapper.LoginResponse;
            if (response == null)
            {
                Debug.LogError("Tried to Init StoreUiManager but LoginResponse is null, cannot populate relevant data");
                return;
            }

            _iapStoreButtonList = InternalSetupStoreButtons(response.IapStore, _iapPurchaseButtonsContentHolder, _iapStoreButtonPrefab);
            // The coins and chests buttons are not kept in a list; nothing here changes them after
            // creation.
            InternalSetupStoreButtons(response.CoinsStore, _coinsPurchaseButtonsContentHolder, _internalStoreButtonPrefab);
            InternalSetupStoreButtons(response.ChestsStore, _chestsPurchaseButtonsContentHolder, _internalStoreButtonPrefab);

            _specialOfferStoreButtonList = InternalSetupStoreButtons(response.SpecialOffersStore.Packages, _specialOfferPurchaseButtonsContentHolder, _specialOfferStoreButtonPrefab);
            // Starts the countdown with the refresh time from the same login response.
            _specialOfferTimer.Init(response.SpecialOffersStore.TimeUntilRefresh);

            PlayerMetaStateClientManager.ClientInstance.UpdateSpecialOfferStoreData(response.SpecialOffersStore);
            // Subscribing after the push above means the handler cannot rebuild the buttons that
            // were just made from that same data.
            PlayerMetaStateClientManager.ClientInstance.SpecialOffersStoreDataUpdated += OnSpecialOffersStoreDataUpdated;

            // Subscribed before StoreManager.Init, so any product list update raised from that
            // point on reaches OnProductListUpdatedEvent.
            StoreManager.BillingManager.ProductListUpdatedEvent += OnProductListUpdatedEvent;

            bool shouldWaitForInit = StoreManager.Init(baseStorePackageDatas: null);
            // When Init returns false, the prices are filled right away from AvailableProducts;
            // otherwise they wait for ProductListUpdatedEvent.
            if (!shouldWaitForInit)
            {
                InternalSetupStoreIapButtons(StoreManager.BillingManager.AvailableProducts);
            }
            Initialized.SafeInvoke();
        }

        /// <summary>
        /// Unregisters each old package from StoreManager before destroying its button. It then
        /// builds the new buttons, which registers the new packages, and restarts the timer with
        /// the new refresh time.
        /// </summary>
        private void OnSpecialOffersStoreDataUpdated(SpecialOffersStoreData specialOffersStoreData)
        {
            foreach (var specialOfferButton in _specialOfferStoreButtonList)
            {
                StoreManager.RemoveStorePackageData(specialOfferButton.BaseStorePackageData);
                Destroy(specialOfferButton.gameObject);
            }
            _specialOfferStoreButtonList.Clear();

            _specialOfferStoreButtonList = InternalSetupStoreButtons(specialOffersStoreData.Packages, _specialOfferPurchaseButtonsContentHolder, _specialOfferStoreButtonPrefab);
            _specialOfferTimer.Init(specialOffersStoreData.TimeUntilRefresh);
        }

        private void OnChangeInMetaScreen(MetaScreenType metaScreenType, TriggeredByData triggeredByData, ScreenNavigationData navigationData)
        {
            if (metaScreenType == MetaScreenType.Store)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        private void OnProductListUpdatedEvent(ProductListUpdatedEventArgs productListUpdatedEventArgs)
        {
            InternalSetupStoreIapButtons(productListUpdatedEventArgs.StoreProductDetailList);
        }

        /// <summary>
        /// Matches each IAP button's ExternalCode against a product's ProductId and writes that
        /// product's FormattedPrice. A button with no match, or of the wrong type, is logged and
        /// keeps its current price text.
        /// </summary>
        private void InternalSetupStoreIapButtons(List<StoreProductDetails> availableStoreProductDetailList)
        {
            // The list is null when InternalInit returned early on a missing login response, and
            // empty when the IAP store had no packages.
            if (_iapStoreButtonList.IsNullOrEmpty())
            {
                return;
            }

            if (availableStoreProductDetailList == null)
            {
                Debug.LogWarning("Got a null list of products");
                return;
            }

            foreach (var baseStoreButton in _iapStoreButtonList)
            {
                var iAPStoreButton = baseStoreButton as IAPStoreButton;
                if (iAPStoreButton == null)
                {
                    Debug.LogError("BaseStoreButton button is not of type IAPStoreButton");
                    continue;
                }

                var storePackageData = iAPStoreButton.BaseStorePackageData;
                if (storePackageData == null)
                {
                    Debug.LogError("BaseStorePackageData is not of type IapStorePackageData");
                    continue;
                }

                // Find returns the first matching product, so duplicate ProductIds resolve to the
                // earliest one in the list.
                var storeProductDetails = availableStoreProductDetailList.Find(x => x.ProductId == storePackageData.ExternalCode);
                if (storeProductDetails == null)
                {
                    Debug.LogErrorFormat("StoreProductDetailList does not contain a product for ExternalCode: {0}", storePackageData.ExternalCode);
                    continue;
                }
                iAPStoreButton.SetPrice(storeProductDetails.FormattedPrice);
            } 
        }

        /// <summary>
        /// For each package in array order, it registers the package with StoreManager,
        /// instantiates the prefab, parents it under holder and calls Setup. An empty array gives
        /// an empty list; a null array throws when the foreach starts.
        /// </summary>
        private List<BaseStoreButton<TStorePackageData>> InternalSetupStoreButtons<TStorePackageData>(TStorePackageData[] baseStorePackageDatas, Transform holder,
            BaseStoreButton<TStorePackageData> baseStoreButtonPrefab) where TStorePackageData : BaseStorePackageData
        {
            List<BaseStoreButton<TStorePackageData>> storeButtonList = new List<BaseStoreButton<TStorePackageData>>();
            foreach (var storePackageData in baseStorePackageDatas)
            {
                StoreManager.AddStorePackageData(storePackageData);
                var button = Instantiate(baseStoreButtonPrefab);
                // SetParent with one argument keeps the instance's world position rather than its
                // local layout.
                button.transform.SetParent(holder);
                button.Setup(storePackageData);
                storeButtonList.Add(button);
            }

            return storeButtonList;
        }

        /// <summary>
        /// Show and Hide toggle the whole container and raise VisibilityChanged with the new state;
        /// OnChangeInMetaScreen drives both.
        /// </summary>
        public void Show()
        {
            _container.SetActive(true);
            VisibilityChanged.SafeInvoke(true);
        }

        public void Hide()
        {
            _container.SetActive(false);
            VisibilityChanged.SafeInvoke(false);
        }

        protected override void InternalOnDestroy()
        {
            // Clearing the event drops every listener at once, since they are not unsubscribed one
            // by one.
            VisibilityChanged = null;

            PlayerMetaStateClientManager.ClientInstance.SpecialOffersStoreDataUpdated -= OnSpecialOffersStoreDataUpdated;

            StoreManager.BillingManager.ProductListUpdatedEvent -= OnProductListUpdatedEvent;

            // The top bar singleton may already be gone during teardown, so it is checked before
            // unsubscribing.
            if (MonoSingleton<MetaTopBarUIManager>.instance != null)
            {
                MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeInMetaScreen;
            }
        }
    }
}
