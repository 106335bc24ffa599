/*
 * Runs store purchases: it keeps a list of store packages with no repeated Id, buys soft-currency
 * and special-offer packages through the meta server, and drives in-app purchases through a
 * billing manager and a server-side verifier. An in-app purchase starts with a server transaction.
 * Its response records an in-progress entry and hands a purchase request to the billing manager.
 * Progress events from the billing manager then find that entry, and on consume success they apply
 * the verified server response that the verifier callback stored earlier under its transaction id.
 * All state is static and shared, and Init must run first because it wires both the progress and
 * verifier handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Analytics.Events.Objects;
using Assets.Scripts.Billing;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.UI.PromotionalPopup;
using MideRel.Billing;
using MideRel.Billing.BillingEventArgs;
using MideRel.Billing.Engines.Interfaces;
using MideRel.Billing.Misc;
using MideRel.Billing.ProductObject;
using MideRel.Billing.Verification.Interfaces;
using MideRel.ServerComms.GameServerComms;
using Types;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    public static class StoreManager
    {
        /// <summary>
        /// Assigned only in the static constructor; the public BillingManager property returns this
        /// same instance.
        /// </summary>
        private static BillingManager _billingManager;
        /// <summary>
        /// Trigger context of the in-app purchase most recently started; copied into the
        /// in-progress entry when the start-transaction response arrives, and nulled whenever any
        /// entry is removed. A second IapPurchase before the first response returns overwrites it.
        /// </summary>
        private static TriggeredByData _currentIapTriggeredByData;
        /// <summary>
        /// Trigger context shared by both internal purchase methods; passed to
        /// InnerStorePackageRedeemed and reset to null on every callback outcome, so overlapping
        /// internal purchases share one value.
        /// </summary>
        private static TriggeredByData _currentInternalPurchaseTriggeredByData;
        /// <summary>
        /// Filled by the verifier success callback and drained on consume success or consume error,
        /// where the key is looked up with TransactionProduct.ExtraInfo. Add throws if the same
        /// transaction id arrives twice before removal.
        /// </summary>
        private static readonly Dictionary<string, ProcessTransactionResponse> _transactionIdToProcessTransactionResponsesDictionary = new Dictionary<string, ProcessTransactionResponse>();
        /// <summary>
        /// Known store packages, kept unique by Id through AddStorePackageData; used to resolve
        /// package ids after internal purchases and internal codes when an IAP transaction starts.
        /// </summary>
        private static readonly List<BaseStorePackageData> _baseStorePackageDatas = new List<BaseStorePackageData>();
        private static readonly List<InprogressIAPTransactionData> _inprogressIAPTransactionDatas = new List<InprogressIAPTransactionData>();

        static StoreManager()
        {
            _billingManager = new BillingManager();
        }

        /// <summary>
        /// A single flag, not a count: adding an entry sets it true, and removing any entry sets it
        /// false even if other entries remain.
        /// </summary>
        public static bool IsIapTransactionInProgress { get; private set; }

        public static BillingManager BillingManager { get { return _billingManager; } }

        public static event Action<InternalStorePackageData, BuyInnerPackageResponse, TriggeredByData> InnerStorePackageRedeemed;

        public static event Action<ProcessTransactionResponse> IapPackageRedeemed;

        public static event Action<PurchaseProgressEventArgs, InprogressIAPTransactionData> InprogressIapTransactionUpdatedEvent;

        public static event Action InnerPackageRedeemError;

        public static event Action<PurchaseProgressStateType> IapPackageRedeemError;

        /// <summary>
        /// Flattens the coin, chest, IAP and special-offer lists plus promotional popup IAP data
        /// into one list. Only PromotionalPopups is null-checked; a null store list makes AddRange
        /// throw. Repeated Ids are kept here and dropped later by AddStorePackageData.
        /// </summary>
        public static List<BaseStorePackageData> GetStorePackageData(LoginResponse loginResponse)
        {
            var storePackagesData = new List<BaseStorePackageData>();
            storePackagesData.AddRange(loginResponse.CoinsStore);
            storePackagesData.AddRange(loginResponse.ChestsStore);
            storePackagesData.AddRange(loginResponse.IapStore);
            storePackagesData.AddRange(loginResponse.SpecialOffersStore.Packages);

            if (loginResponse.PromotionalPopups != null)
            {
                // Popups without IapData are skipped, so a popup-only list of three with one
                // IapData adds one package.
                var promotionalPackageData = loginResponse.PromotionalPopups.Where(promoPoup => promoPoup.IapData != null)
                                                          .Select(promoPopup => promoPopup.IapData).ToArray();
                storePackagesData.AddRange(promotionalPackageData);
            }

            return storePackagesData;
        }

        /// <summary>
        /// Merges the given packages on every call, then initializes billing at most once: it
        /// returns false when billing is already initialized and true after wiring the handlers and
        /// calling Initialize. Packages are still merged when it returns false.
        /// </summary>
        public static bool Init(List<BaseStorePackageData> baseStorePackageDatas = null)
        {
            if (baseStorePackageDatas != null)
            {
                foreach (var baseStorePackageData in baseStorePackageDatas)
                {
                    AddStorePackageData(baseStorePackageData);
                }
            }

            if (_billingManager.IsBillingInitialized)
            {
                return false;
            }

            // Subscribed before Initialize so progress events raised after initialization reach
            // the handler.
            _billingManager.ProductProgressUpdatedEvent += OnProductProgressUpdatedEvent;

            var verifier = GetVerifier();
            var cobraBillingVerifier = verifier as CobraBillingVerifier;

            // GetVerifier returns a CobraBillingVerifier, so this cast succeeds and the handler
            // that fills the transaction dictionary is attached.
            if (cobraBillingVerifier != null)
            {
                cobraBillingVerifier.OnProcessTransactionResponseSuccess += OnProcessTransactionResponseSuccess;
            }

            _billingManager.Initialize(verifier, InitCompleteCallback, GetBillingEngine());

            return true;
        }

        private static void OnProcessTransactionResponseSuccess(ProcessTransactionResponse processTransactionResponse)
        {
            _transactionIdToProcessTransactionResponsesDictionary.Add(processTransactionResponse.TransactionId, processTransactionResponse);
        }

        private static IBillingEngine GetBillingEngine()
        {
            var iapBillingEngineFactory = new IAPBillingEngineFactory();

            var billingEngine = iapBillingEngineFactory.CreatePlatformBillingEngine();

            return billingEngine;
        }

        private static IVerifier GetVerifier()
        {
            var verifier = new CobraBillingVerifier();

            return verifier;
        }

        /// <summary>
        /// Registers the external codes of the login response's IapStore with the billing manager.
        /// If no login response exists yet, it logs and leaves the product list unchanged.
        /// </summary>
        private static void InitCompleteCallback(InitializationCompleteEventArgs initializationCompleteEventArgs)
        {
            var loginResponse = MetaServerWrapper.LoginResponse;

            if (loginResponse == null)
            {
                Debug.LogError("InitCompleteCallback called but LoginResponse is null, cannot initialize IAP purchases");
                return;
            }

            // Only IapStore entries are listed; IAP data that came from promotional popups is not
            // part of this product list.
            var productList = loginResponse.IapStore.Select(iapPackage => iapPackage.ExternalCode).ToList();

            _billingManager.UpdateProductList(productList);
        }

        /// <summary>
        /// Linear scan by Id, so the first package with a given Id wins; adding a second package
        /// with Id "a" keeps the original object.
        /// </summary>
        public static void AddStorePackageData(BaseStorePackageData baseStorePackageData)
        {
            var duplicateStoreData = _baseStorePackageDatas.Any(storePackageData => storePackageData.Id == baseStorePackageData.Id);

            if (duplicateStoreData)
            {
                return;
            }

            _baseStorePackageDatas.Add(baseStorePackageData);
        }

        /// <summary>
        /// List.Remove matches through the type's Equals, not by comparing Id.
        /// </summary>
        public static void RemoveStorePackageData(BaseStorePackageData baseStorePackageData)
        {
            _baseStorePackageDatas.Remove(baseStorePackageData);
        }

        /// <summary>
        /// Only starts the server transaction; the platform purchase begins in
        /// OnStartTransactionCallback once the server returns a transaction id.
        /// </summary>
        public static void IapPurchase(string internalCode, TriggeredByType triggeredByType, string triggeredByData = null)
        {
            _currentIapTriggeredByData = new TriggeredByData(triggeredByType, triggeredByData);

            MetaServerWrapper.StartTransaction(internalCode, OnStartTransactionCallback);
        }

        public static void InternalPurchase(InternalStorePackageData internalStorePackageData, bool autoUpdatePlayerData, TriggeredByType triggeredByType, string triggeredByData = null)
        {
            _currentInternalPurchaseTriggeredByData = new TriggeredByData(triggeredByType, triggeredByData);

            // The lambda captures autoUpdatePlayerData so the callback knows whether to apply
            // returned player data.
            MetaServerWrapper.BuyInnerPackage(internalStorePackageData, response => { OnBuyInnerPackageCallback(response, autoUpdatePlayerData); });
        }

        public static void InternalSpecialOfferPurchase(InternalStorePackageData internalStorePackageData, bool autoUpdatePlayerData, TriggeredByType triggeredByType, string triggeredByData = null)
        {
            _currentInternalPurchaseTriggeredByData = new TriggeredByData(triggeredByType, triggeredByData);

            MetaServerWrapper.BuySpecialOfferPackage(internalStorePackageData, response => { OnBuyInnerPackageCallback(response, autoUpdatePlayerData); });
        }

        /// <summary>
        /// A failed transport or server status raises PurchaseError and records nothing. Otherwise
        /// it records the in-progress entry and asks the billing manager to buy the external
        /// product, tagged with the server transaction id.
        /// </summary>
        private static void OnStartTransactionCallback(Response<StartTransactionResponse> response)
        {
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                IapPackageRedeemError.SafeInvoke(PurchaseProgressStateType.PurchaseError);
                return;
            }

            // If the package cannot be resolved, this only logs, and the purchase below still
            // proceeds with no entry and the flag unchanged.
            AddInProgressIapTransactionData(response.ResponseData, _currentIapTriggeredByData);

            var purchaseRequest = new PurchaseRequest(response.ResponseData.ExternalCode, response.ResponseData.TransactionId);

            _billingManager.PurchaseProduct(purchaseRequest);
        }

        /// <summary>
        /// Failures end here with no log or event; only success is logged.
        /// </summary>
        private static void OnCancelTransactionCompleteCallback(Response<BaseResponse> response)
        {
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                return;
            }

            Debug.LogFormat("Cancel transaction completed successfully");
        }

        /// <summary>
        /// Three outcomes: missing response data raises the error event, a failed status raises it
        /// only for insufficient resources, and success applies rewards and raises
        /// InnerStorePackageRedeemed. The trigger context is cleared in every case.
        /// </summary>
        private static void OnBuyInnerPackageCallback(Response<BuyInnerPackageResponse> response, bool updatePlayerData)
        {
            if (response == null || response.ResponseData == null)
            {
                Debug.LogFormat("Player has insufficient resources to complete the purhcase");

                InnerPackageRedeemError.SafeInvoke();
                _currentInternalPurchaseTriggeredByData = null;
                return;
            }

            // Reached with non-null ResponseData, so reading StatusCode is safe; other failure
            // codes clear the trigger without any event.
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                if (response.ResponseData.StatusCode == StatusCodeType.InsufficientResources)
                {
                    Debug.LogFormat("Player has insufficient resources to complete the purhcase", response.ResponseData.PackageId);

                    InnerPackageRedeemError.SafeInvoke();
                }

                _currentInternalPurchaseTriggeredByData = null;
                return;
            }

            if (response.ResponseData.PlayerData != null)
            {
                // Player data is applied only when the caller asked for it, while items and chest
                // data below are always applied.
                if (updatePlayerData)
                {
                    PlayerMetaStateClientManager.ClientInstance.UpdatePlayerData(response.ResponseData.PlayerData);
                }
            }

            if (response.ResponseData.Items != null)
            {
                PlayerMetaStateClientManager.ClientInstance.UpdateArmoryItems(response.ResponseData.Items);
            }

            if (response.ResponseData.ChestData != null)
            {
                if (response.ResponseData.ChestData.ChestData != null)
                {
                    PlayerMetaStateClientManager.ClientInstance.UpdateByOpenChestMessage(response.ResponseData.ChestData.ChestData);
                }
            }

            // Yields null when the Id is unknown or the package is not internal; the event still
            // fires with a null package.
            var baseStorePackageData = _baseStorePackageDatas.FirstOrDefault(x => x.Id == response.ResponseData.PackageId);
            InternalStorePackageData internalStorePackageData = null;

            if (baseStorePackageData != null)
            {
                internalStorePackageData = baseStorePackageData as InternalStorePackageData;
            }

            InnerStorePackageRedeemed.SafeInvoke(internalStorePackageData, response.ResponseData, _currentInternalPurchaseTriggeredByData);

            _currentInternalPurchaseTriggeredByData = null;

            Debug.LogFormat("Redeeming player with product: {0}", response.ResponseData.PackageId);
        }

        /// <summary>
        /// Applies the server-verified rewards before raising IapPackageRedeemed, so subscribers
        /// see updated player state. Unlike the internal path, player data is applied
        /// unconditionally.
        /// </summary>
        private static void RedeemIapPackage(ProcessTransactionResponse response)
        {
            if (response.PlayerData != null)
            {
                PlayerMetaStateClientManager.ClientInstance.UpdatePlayerData(response.PlayerData);
            }

            if (response.Items != null)
            {
                PlayerMetaStateClientManager.ClientInstance.UpdateArmoryItems(response.Items);
            }

            if (response.ChestData != null)
            {
                if (response.ChestData.ChestData != null)
                {
                    PlayerMetaStateClientManager.ClientInstance.UpdateByOpenChestMessage(response.ChestData.ChestData);
                }
            }

            IapPackageRedeemed.SafeInvoke(response);

            Debug.LogFormat("Redeeming player with product: {0}", response.InternalCode);
        }

        /// <summary>
        /// Resolves the package by matching the response InternalCode against Id; only IAP packages
        /// are recorded.
        /// </summary>
        private static void AddInProgressIapTransactionData(StartTransactionResponse response, TriggeredByData triggeredByData)
        {
            var storePackageData = _baseStorePackageDatas.FirstOrDefault(storePackage => storePackage.Id == response.InternalCode);
            var iapStorePackageData = storePackageData as IapStorePackageData;

            if (iapStorePackageData == null)
            {
                Debug.LogErrorFormat("Unable to locate iapStorePackageData with InternalCode: {0}", response.InternalCode);
                return;
            }

            var inprogressIapTransactionData = new InprogressIAPTransactionData
            {
                IapStorePackageData = iapStorePackageData,
                TransactionId = response.TransactionId,
                TriggeredByData = triggeredByData
            };

            _inprogressIAPTransactionDatas.Add(inprogressIapTransactionData);

            IsIapTransactionInProgress = true;
        }


        /// <summary>
        /// A null argument leaves the list unchanged but still clears the trigger context and the
        /// flag.
        /// </summary>
        private static void RemoveInProgressIapTransactionData(InprogressIAPTransactionData inProgressIapTransactionData)
        {
            _inprogressIAPTransactionDatas.Remove(inProgressIapTransactionData);

            _currentIapTriggeredByData = null;
            IsIapTransactionInProgress = false;
        }

        /// <summary>
        /// Finds the entry whose package ExternalCode equals the event's ProductId; with two
        /// entries for one product the earliest matches, and with none it is null. Subscribers get
        /// every state before the switch acts on it.
        /// </summary>
        private static void OnProductProgressUpdatedEvent(PurchaseProgressEventArgs purchaseProgressEventArgs)
        {
            var inApTransactionData =
                _inprogressIAPTransactionDatas.FirstOrDefault(inAppTransaction => inAppTransaction.IapStorePackageData.ExternalCode == purchaseProgressEventArgs.TransactionProduct.ProductId);

            InprogressIapTransactionUpdatedEvent.SafeInvoke(purchaseProgressEventArgs, inApTransactionData);

            switch (purchaseProgressEventArgs.ProgressState)
            {
                case PurchaseProgressStateType.PurchaseCanceled:
                case PurchaseProgressStateType.PurchaseError:
                case PurchaseProgressStateType.VerificationError:
                case PurchaseProgressStateType.VerificationFailed:
                    IapPackageRedeemError.SafeInvoke(purchaseProgressEventArgs.ProgressState);
                    RemoveInProgressIapTransactionData(inApTransactionData);

                    // Server cancellation is requested only when ExtraInfo holds a transaction id
                    // to cancel.
                    if (!string.IsNullOrEmpty(purchaseProgressEventArgs.TransactionProduct.ExtraInfo))
                    {
                        MetaServerWrapper.CancelTransaction(purchaseProgressEventArgs.TransactionProduct, OnCancelTransactionCompleteCallback);
                    }

                    break;
                // The stored verifier response is applied and then removed, so it is redeemed
                // once.
                case PurchaseProgressStateType.PurchaseConsumeSuccess:
                    RemoveInProgressIapTransactionData(inApTransactionData);

                    // ExtraInfo must be non-null here; Dictionary.ContainsKey throws on a null
                    // key.
                    if (_transactionIdToProcessTransactionResponsesDictionary.ContainsKey(purchaseProgressEventArgs.TransactionProduct.ExtraInfo))
                    {
                        var processTransactionResponse = _transactionIdToProcessTransactionResponsesDictionary[purchaseProgressEventArgs.TransactionProduct.ExtraInfo];

                        RedeemIapPackage(processTransactionResponse);
                        _transactionIdToProcessTransactionResponsesDictionary.Remove(purchaseProgressEventArgs.TransactionProduct.ExtraInfo);
                    }
                    else
                    {
                        Debug.LogErrorFormat("Tried to invoke PurchaseConsumeSuccess but ProcessTransactionResponse.TranscactionId: {0} is not part of the dictionary",
                                             purchaseProgressEventArgs.TransactionProduct.ExtraInfo);
                    }

                    break;

                // The stored verifier response is discarded without applying any rewards.
                case PurchaseProgressStateType.PurchaseConsumeError:
                    IapPackageRedeemError.SafeInvoke(purchaseProgressEventArgs.ProgressState);
                    RemoveInProgressIapTransactionData(inApTransactionData);

                    if (_transactionIdToProcessTransactionResponsesDictionary.ContainsKey(purchaseProgressEventArgs.TransactionProduct.ExtraInfo))
                    {
                        _transactionIdToProcessTransactionResponsesDictionary.Remove(purchaseProgressEventArgs.TransactionProduct.ExtraInfo);
                    }
                    else
                    {
                        Debug.LogErrorFormat("Tried to invoke PurchaseConsumeError but ProcessTransactionResponse.TranscactionId: {0} is not part of the dictionary",
                                             purchaseProgressEventArgs.TransactionProduct.ExtraInfo);
                    }

                    break;

                // Intermediate states need no action beyond the update event already raised.
                case PurchaseProgressStateType.InitiatePurchase:
                case PurchaseProgressStateType.PurchaseAuth:
                case PurchaseProgressStateType.PurchaseStart:
                case PurchaseProgressStateType.PurchaseSuccessful:
                case PurchaseProgressStateType.VerificationSuccess:
                    break;
                default:
                    // Any state added to the enum must be given a case, or this throws.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
