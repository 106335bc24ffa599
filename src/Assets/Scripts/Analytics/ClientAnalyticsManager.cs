/*
 * Turns game, store, tutorial, popup, chest and session events into analytics events and sends
 * them through one shared analytics manager. Some milestones also go to Facebook and AppsFlyer.
 * Init creates the manager once, starts Facebook initialisation and subscribes the handlers; most
 * lobby, store and gameplay handlers are attached only once player meta state exists. Each handler
 * builds an event keyed by the player's public id and passes it to LogEvent, which fills shared
 * player fields and then either sends the event at once or queues it. Queued events are flushed on
 * scene changes, round results and session end, and Facebook events wait on a promise that the SDK
 * init callbacks resolve.
 */
namespace Assets.Scripts.Analytics
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using global::Analytics.Events.Base;
    using global::Analytics.Events.Meta;
    using global::Analytics.Events.Objects;
    using global::Analytics.Events.Tutorial;
    using global::Billing;
    using MideRel.Analytics;
    using MideRel.Billing.BillingEventArgs;
    using MideRel.Billing.Misc;
    using MideRel.Extensions;
    using MideRel.Facebook;
    using MideRel.Facebook.DataTypes;
    using MideRel.Facebook.DataTypes.SdkCallResults;
    using MideRel.Utils;

    using Assets.Scripts.Analytics.Events;
    using Assets.Scripts.Analytics.Events.Base;
    using Assets.Scripts.Analytics.Events.Data;
    using Assets.Scripts.Analytics.Events.Meta;
    using Assets.Scripts.Billing;
    using Assets.Scripts.Lobby.Armory;
    using Assets.Scripts.Lobby.Popups;
    using Assets.Scripts.Managers;
    using Assets.Scripts.Networking;
    using Assets.Scripts.Networking.Meta;
    using Assets.Scripts.Networking.Meta.Data;
    using Assets.Scripts.Networking.Meta.Objects;
    using Assets.Scripts.Networking.Meta.Objects.Chests;
    using Assets.Scripts.Networking.Meta.Objects.Store;
    using Assets.Scripts.Networking.Meta.Responses;
    using Assets.Scripts.Networking.Meta.Types;
    using Assets.Scripts.Player.Controller;
    using Assets.Scripts.StateMachine;
    using Assets.Scripts.StateMachine.States;
    using Assets.Scripts.Tutorial;
    using Assets.Scripts.Tutorial.Types;
    using Assets.Scripts.Types;
    using Assets.Scripts.UI;
    using Assets.Scripts.UI.MetaTopBar;
    using Assets.Scripts.UI.PromotionalPopup;
    using Assets.Scripts.Units;
    using Assets.Scripts.Utils;

    using RSG;

    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.Events;

    /// <summary>
    /// High level analytics manager. Provides a fully contained solution for analytics - init, logging, etc...
    /// </summary>
    public static class ClientAnalyticsManager
    {
        #region Private Members

        /// <summary>
        /// Used to store instance of Analytics Manager
        /// </summary>
        private static CobraAnalyticsManager _analyticsManager;

        /// <summary>
        /// Used to log screen exit event (previousScreen)
        /// </summary>
        private static MetaScreenType? _previouslyActiveMetaScreenType;

        /// <summary>
        /// Used to log triggeredBy on second screen change event
        /// </summary>
        private static TriggeredByData _lastTriggeredByData;

        /// <summary>
        /// FB manager, Used for Facebook analytics
        /// </summary>
        private static IFacebookManager _facebookManager;

        /// <summary>
        /// Is Facebook SDK initialized ?
        /// </summary>
        private static bool _isFacebookInit = false;

        #endregion // Private Members

        #region Event Handlers

        /// <summary>
        /// Carries the Facebook SDK initialisation outcome to handlers added by
        /// WaitForFacebookInit. Both init callbacks raise it once and then set it to null, so each
        /// waiting handler runs a single time and handlers do not build up across calls.
        /// </summary>
        private static event Action<bool> FacebookInit;

        #endregion

        /// <summary>
        /// Prepare for analytics logging
        /// </summary>
        public static void Init()
        {
            // A non-null manager makes Init idempotent. LogFacebookEvent and
            // SendNotificationClickedEvent call Init on every use, so later calls must return
            // here; running the subscriptions below a second time would attach every handler twice
            // and log each event twice.
            if (_analyticsManager != null)
            {
                return; // Already initialised
            }

            // With analytics disabled nothing is created or subscribed, and _analyticsManager
            // stays null. Every later Init call therefore reads the flag again, and LogEvent drops
            // each event at its null-manager check.
            bool analyticsEnabled = StaticConfigurationManager.SharedConfiguration.AnalyticsEnabled;
            if (!analyticsEnabled)
            {
                return;
            }

            // If creation fails the field stays null, so the next call to Init tries the whole
            // setup again. No handler has been subscribed yet at this point.
            _analyticsManager = CobraAnalyticsManagerInitialiser.InstantiateAnalyticsManager(StaticConfigurationManager.AnalyticsManagerConfiguration);
            if (_analyticsManager == null)
            {
                Debug.LogError("Unable to initialize analytics manager");
                return;
            }

            // The Facebook manager is created only after the analytics manager exists. Its two
            // callbacks settle any promises returned by WaitForFacebookInit, which lets Facebook
            // events requested before the SDK is ready be logged once initialisation succeeds.
            _facebookManager = new JellyFacebookManager();
            _facebookManager.Initialize(FacebookInitializedCallback, FacebookInitializeFailedCallback, StaticConfigurationManager.ClientConfiguration.FacebookAppId);

            // These subscriptions are made right away, unlike those in
            // PlayerMetaStateClientManagerOnInitialized, which wait for player meta state. The
            // session handlers check for a login response and a meta state instance themselves
            // before logging anything.
            ClientSessionManager.SessionStarted += OnSessionStarted;
            ClientSessionManager.SessionEnded   += OnSessionEnded;
            MetaServerWrapper.NameSet += OnNameSet;
            PlayerMetaStateClientManager.PlayerAttributionReceived += OnPlayerAttributionReceived;
            PromotionalPopupManager.Initialized += PromotionalPopupManagerOnInitialized;
            TutorialFlowManager.Initialized += OnTutorialFlowManagerOnInitialized;

            // If player meta state already exists, the dependent handlers are attached now.
            // Otherwise they are attached when its Initialized event fires, and that handler then
            // removes itself from the event.
            if (PlayerMetaStateClientManager.ClientInstance != null)
            {
                PlayerMetaStateClientManagerOnInitialized();
            }
            else
            {
                PlayerMetaStateClientManager.Initialized += PlayerMetaStateClientManagerOnInitialized;
            }
        }

        /// <summary>
        /// Add listeners - need to wait until the client data is initialized
        /// </summary>
        private static void PlayerMetaStateClientManagerOnInitialized()
        {
            // Unsubscribing first means a later raise of Initialized cannot attach every handler a
            // second time. When Init calls this method directly, the removal does nothing because
            // the handler was never added.
            PlayerMetaStateClientManager.Initialized -= PlayerMetaStateClientManagerOnInitialized;


            // Scene changes turn the round listeners on or off and flush queued events. See
            // OnActiveSceneChanged for the details.
            SceneManager.activeSceneChanged += OnActiveSceneChanged;

            PlayerControllerClient.LocalPlayerControllerAssigned    += OnLocalPlayerControllerAssigned;
            PlayerControllerClient.LocalUnitSpawned                 += OnLocalUnitSpawned;
            WelrenexNetworkManager.ClientDisconnectedForcefully     += OnClientDisconnectedForcefully;

            // The store, armory and chest hooks feed the purchase, upgrade and chest events
            // further down. Each of them builds a single event per raise.
            StoreManager.InprogressIapTransactionUpdatedEvent       += OnInprogressIapTransactionUpdatedEvent;
            ArmoryAbilityButton.ArmoryAbilitySuccessfulUpgrade      += OnArmoryAbilitySuccessfulUpgrade;
            MetaServerWrapper.OpenedChest                           += OnOpenedChest;
            MetaServerWrapper.OpenedChestWithGems                   += OnOpenedChestWithGems;
            MetaServerWrapper.UnlockChest                           += OnUnlockChest;
            StoreManager.IapPackageRedeemed                         += OnIapPackageRedeemed;
            StoreManager.InnerStorePackageRedeemed                  += OnInnerStorePackagePurchaseRedeemed;

            // Closed and ClickedConfirm share one handler, so a confirm click is logged as a
            // PopupClosedEvent with the termination type passed by the popup manager.
            // PopupManager.instance and MetaTopBarUIManager.instance are dereferenced directly and
            // must exist when this runs.
            LobbyUiManager.EnteredLobby += OnEnteredLobby;
            LobbyUiManager.ExitedLobby += OnExitedLobby;
            PopupManager.instance.PopupOpened += OnPopupOpened;
            PopupManager.instance.Closed += OnPopupClosed;
            PopupManager.instance.ClickedConfirm += OnPopupClosed;
            MetaTopBarUIManager.instance.ChangeInMetaScreen += OnChangeInMetaScreen;

            Debug.Log("Successfully initialized client analytics manager");
        }

        #region Tutorial

        /// <summary>
        /// TutorialFlowManager can raise Initialized while it has no live instance. In that case no
        /// tutorial handler is attached and no tutorial events are logged.
        /// </summary>
        private static void OnTutorialFlowManagerOnInitialized()
        {
            if (TutorialFlowManager.instance == null)
            {
                return;
            }

            // All six tutorial hooks are attached together, and OnTutorialCompleted removes the
            // same six. Tutorial events are sent immediately rather than queued.
            TutorialFlowManager.instance.LobbyPhaseCompleted += OnLobbyPhaseCompleted;
            TutorialFlowManager.instance.LobbyPhaseStarted += OnLobbyPhaseStarted;
            TutorialFlowManager.instance.GamePhaseCompleted += OnGamePhaseCompleted;
            TutorialFlowManager.instance.GamePhaseStarted += OnGamePhaseStarted;
            TutorialFlowManager.instance.TutorialStarted += OnTutorialStarted;
            TutorialFlowManager.instance.TutorialCompleted += OnTutorialCompleted;
        }

        private static void OnTutorialStarted()
        {
            // The start event only carries the public id. LogEvent adds the session and player
            // fields if the event type supports them.
            TutorialStartEvent analyticsEvent = new TutorialStartEvent(PlayerMetaStateClientManager.PublicId);
            LogEvent(analyticsEvent, true);
        }

        private static void OnTutorialCompleted()
        {
            // Completing the tutorial detaches this class from the Initialized event and from
            // every instance event. As a result, a tutorial flow manager that initialises later is
            // not tracked, and no tutorial events are logged after this point.
            TutorialFlowManager.Initialized -= OnTutorialFlowManagerOnInitialized;

            if (TutorialFlowManager.instance != null)
            {
                TutorialFlowManager.instance.LobbyPhaseCompleted -= OnLobbyPhaseCompleted;
                TutorialFlowManager.instance.LobbyPhaseStarted -= OnLobbyPhaseStarted;
                TutorialFlowManager.instance.GamePhaseCompleted -= OnGamePhaseCompleted;
                TutorialFlowManager.instance.GamePhaseStarted -= OnGamePhaseStarted;
                TutorialFlowManager.instance.TutorialStarted -= OnTutorialStarted;
                TutorialFlowManager.instance.TutorialCompleted -= OnTutorialCompleted;
            }

            // Completion is also sent to Facebook as "finished_tutorial", deferred until the SDK
            // is initialised. AppsFlyer gets "Tutorial_End" with an empty parameter dictionary,
            // and then the internal TutorialEndEvent is logged.
            LogFacebookEvent("finished_tutorial");

            Debug.Log("AppsFlyer: Tutorial completed");
            AppsFlyer.trackRichEvent("Tutorial_End", new Dictionary<string, string>());
            
            TutorialEndEvent analyticsEvent = new TutorialEndEvent(PlayerMetaStateClientManager.PublicId);
            LogEvent(analyticsEvent, true);
        }

        private static void OnLobbyPhaseStarted(LobbyTutorialPhase lobbyTutorialPhase)
        {
            // Lobby and game phases share one event type and are told apart by Type ("Lobby" or
            // "Game"). Phase holds the enum member's name as produced by ToString.
            TutorialPhaseStartEvent analyticsEvent = new TutorialPhaseStartEvent(PlayerMetaStateClientManager.PublicId)
            {
                Type = "Lobby",
                Phase = lobbyTutorialPhase.ToString()
            };

            LogEvent(analyticsEvent, true);
        }

        /// <summary>
        /// This is the game-side counterpart of OnLobbyPhaseStarted. It fills the same event type
        /// with Type set to "Game".
        /// </summary>
        private static void OnGamePhaseStarted(GameTutorialPhase gameTutorialPhase)
        {
            TutorialPhaseStartEvent analyticsEvent = new TutorialPhaseStartEvent(PlayerMetaStateClientManager.PublicId)
            {
                Type = "Game",
                Phase = gameTutorialPhase.ToString()
            };

            LogEvent(analyticsEvent, true);
        }

        private static void OnLobbyPhaseCompleted(LobbyTutorialPhase lobbyTutorialPhase)
        {
            // Phase end events mirror the start events. Type again separates the lobby phases from
            // the game phases.
            TutorialPhaseEndEvent analyticsEvent = new TutorialPhaseEndEvent(PlayerMetaStateClientManager.PublicId)
            {
                Type = "Lobby",
                Phase = lobbyTutorialPhase.ToString()
            };

            LogEvent(analyticsEvent, true);
        }

        private static void OnGamePhaseCompleted(GameTutorialPhase gameTutorialPhase)
        {
            // This logs the end of a game tutorial phase. Phase carries the name of the
            // GameTutorialPhase value.
            TutorialPhaseEndEvent analyticsEvent = new TutorialPhaseEndEvent(PlayerMetaStateClientManager.PublicId)
            {
                Type = "Game",
                Phase = gameTutorialPhase.ToString()
            };

            LogEvent(analyticsEvent, true);
        }
        #endregion

        #region Promo Popup Analytics Events

        /// <summary>
        /// Removes the three promo handlers from the instance that is being destroyed. The null
        /// check covers a Destroyed raise that comes after the instance reference has already been
        /// cleared.
        /// </summary>
        private static void PromotionalPopupManagerOnDestroyed()
        {
            if (PromotionalPopupManager.instance == null)
            {
                return;
            }

            PromotionalPopupManager.instance.PromotionalPopupRequestFailed -= OnPromotionalPopupRequestFailed;
            PromotionalPopupManager.instance.PromotionalPopupOpened -= OnPromotionalPopupOpened;
            PromotionalPopupManager.instance.PromotionalPopupClosed -= OnPromotionalPopupClosed;
        }

        private static void PromotionalPopupManagerOnInitialized()
        {
            // Subscribing to Destroyed lets the handlers be detached from this instance before it
            // goes away. Because Init listens to Initialized, a new instance gets fresh
            // subscriptions when it is initialised.
            PromotionalPopupManager.instance.Destroyed += PromotionalPopupManagerOnDestroyed;

            PromotionalPopupManager.instance.PromotionalPopupRequestFailed += OnPromotionalPopupRequestFailed;
            PromotionalPopupManager.instance.PromotionalPopupOpened += OnPromotionalPopupOpened;
            PromotionalPopupManager.instance.PromotionalPopupClosed += OnPromotionalPopupClosed;
        }

        private static void OnPromotionalPopupOpened(PromotionalPopupData promotionalPopupData)
        {
            PromoPopupOpenEvent analyticsEvent = new PromoPopupOpenEvent(PlayerMetaStateClientManager.PublicId);
            // The event is logged only when populating succeeds. The helper returns false only for
            // a null event object.
            if (!TryPopuplateBasePromotionalPopupEvent(analyticsEvent, promotionalPopupData))
            {
                return;
            }

            LogEvent(analyticsEvent, true);
        }

        private static void OnPromotionalPopupClosed(PromotionalPopupData promotionalPopupData)
        {
            // The close event goes through the same population as the open event, so both carry
            // identical promo id, action type and promo data.
            PromoPopupCloseEvent analyticsEvent = new PromoPopupCloseEvent(PlayerMetaStateClientManager.PublicId);
            if (!TryPopuplateBasePromotionalPopupEvent(analyticsEvent, promotionalPopupData))
            {
                return;
            }

            LogEvent(analyticsEvent, true);
        }

        /// <summary>
        /// Fills the promo id, the action type's enum name and a type-specific PromoData string.
        /// The string is empty for NoAction, serialized IAP data for DirectIap, the redirection
        /// enum name for InGameRedirect, and the raw URL for ExternalRedirect.
        /// </summary>
        private static bool TryPopuplateBasePromotionalPopupEvent(BasePromoPopupEvent basePromoPopupEvent, PromotionalPopupData promotionalPopupData)
        {
            if (basePromoPopupEvent == null)
            {
                return false;
            }

            string promoData = string.Empty;

            switch (promotionalPopupData.Type)
            {
                case PromotionalPopupType.NoAction:
                    break;
                case PromotionalPopupType.DirectIap:
                    promoData = JsonUtil.Serialize(promotionalPopupData.IapData);
                    break;
                case PromotionalPopupType.InGameRedirect:
                    promoData = promotionalPopupData.RedirectionType.ToString();
                    break;
                case PromotionalPopupType.ExternalRedirect:
                    promoData = promotionalPopupData.ExternalUrl;
                    break;
                default:
                    // An unrecognised popup type throws instead of logging. The exception leaves
                    // the handler and reaches whoever raised the popup event.
                    throw new ArgumentOutOfRangeException();
            }

            basePromoPopupEvent.PromoPopupId = promotionalPopupData.Id;
            basePromoPopupEvent.PromoActionType = promotionalPopupData.Type.ToString();
            basePromoPopupEvent.PromoData = promoData;
            
            return true;
        }

        private static void OnPromotionalPopupRequestFailed(string errorMessage)
        {
            // The error message is stored as the fail type without any change. This event does not
            // use the promo data population.
            PromoPopupFailEvent analyticsEvent = new PromoPopupFailEvent(PlayerMetaStateClientManager.PublicId)
            {
                PromoFailType = errorMessage
            };

            LogEvent(analyticsEvent, true);
        }
        #endregion

        /// <summary>
        /// Exit is checked before enter, and the fields are updated last, because both log methods
        /// compare the new screen with the previous one and the store-close event reuses the
        /// previous trigger data. For example, going from Store to Armory logs StoreClosed with the
        /// stored trigger, then EnterArmory, and then stores Armory and the new trigger.
        /// </summary>
        private static void OnChangeInMetaScreen(MetaScreenType metaScreenType, TriggeredByData triggeredByData, ScreenNavigationData navigationData)
        {
            LogMetaScreenExitEvent(metaScreenType, triggeredByData);
            LogMetaScreenEnterEvent(metaScreenType, triggeredByData);
            _lastTriggeredByData = triggeredByData;
            _previouslyActiveMetaScreenType = metaScreenType;
        }

        private static void LogMetaScreenExitEvent(MetaScreenType metaScreenType, TriggeredByData triggeredByData)
        {
            // Since && binds tighter than ||, these are two separate tests: leaving Armory or
            // leaving Monstery for any other screen. Both log ExitArmoryEvent. Going from Armory
            // to Monstery logs an exit and then an enter, while Armory to Armory logs nothing. On
            // the first change the previous screen is null, so neither test matches.
            if (metaScreenType != MetaScreenType.Armory && _previouslyActiveMetaScreenType == MetaScreenType.Armory ||
                metaScreenType != MetaScreenType.Monstery && _previouslyActiveMetaScreenType == MetaScreenType.Monstery)
            {
                ExitArmoryEvent exitArmoryEvent = new ExitArmoryEvent(PlayerMetaStateClientManager.PublicId);
                LogEvent(exitArmoryEvent, true);
                return;
            }

            // StoreClosedEvent takes _lastTriggeredByData, which is the trigger of the change that
            // opened the store, not the trigger of the change that closes it. If that trigger was
            // null, the two fields are left unset.
            if (metaScreenType != MetaScreenType.Store && _previouslyActiveMetaScreenType == MetaScreenType.Store)
            {
                StoreClosedEvent storeClosedEvent = new StoreClosedEvent(PlayerMetaStateClientManager.PublicId);
                if (_lastTriggeredByData != null)
                {
                    storeClosedEvent.TriggeredBy = _lastTriggeredByData.TriggeredByType.ToString();
                    storeClosedEvent.TriggeredByData = _lastTriggeredByData.Data;
                }

                LogEvent(storeClosedEvent, true);
            }
        }

        private static void LogMetaScreenEnterEvent(MetaScreenType metaScreenType, TriggeredByData triggeredByData)
        {
            // Entering the store records the trigger of the current change. Armory and Monstery
            // both count as entering the armory.
            if (metaScreenType == MetaScreenType.Store)
            {
                StoreOpenedEvent storeOpenedEvent = new StoreOpenedEvent(PlayerMetaStateClientManager.PublicId);
                if (triggeredByData != null)
                {
                    storeOpenedEvent.TriggeredBy = triggeredByData.TriggeredByType.ToString();
                    storeOpenedEvent.TriggeredByData = triggeredByData.Data;
                }

                LogEvent(storeOpenedEvent, true);
            }
            else if (metaScreenType == MetaScreenType.Armory || metaScreenType == MetaScreenType.Monstery)
            {
                EnterArmoryEvent enterArmoryEvent = new EnterArmoryEvent(PlayerMetaStateClientManager.PublicId);
                LogEvent(enterArmoryEvent, true);
            }
        }

        /// <summary>
        /// Null or empty event names are ignored. Init is called first so that the Facebook manager
        /// gets created if analytics is enabled and setup has not happened yet.
        /// </summary>
        private static void LogFacebookEvent(string eventName, float? value = null, Dictionary<string, object> parameters = null)
        {

            if (eventName.IsNullOrEmpty())
            {
                return;
            }

            Init();

            // The log call runs only when the init promise resolves. If Facebook initialisation
            // fails, the promise is rejected and this callback is skipped, so the event is not
            // logged.
            WaitForFacebookInit()
                .Done(
                    delegate()
                    {
                        Debug.LogFormat("Logging Facebook event '{0}'", eventName);
                        _facebookManager.LogAppEvent(eventName, value, parameters, FacebookApiCallFailedCallback);
                    });
        }

        private static void FacebookApiCallFailedCallback(FacebookSdkCallFailReason facebookSdkCallFailReason, string s)
        {
            // Failures of individual Facebook calls are reported only as warnings and are not
            // retried.
            Debug.LogWarningFormat("FacebookApiCallFailedCallback: {0}", facebookSdkCallFailReason);
        }

        /// <summary>
        /// Returns a promise that resolves at once when initialisation has already succeeded.
        /// Otherwise it adds a one-shot handler to FacebookInit that resolves on success or rejects
        /// with an exception on failure.
        /// </summary>
        private static IPromise WaitForFacebookInit()
        {
            IPromise promiseFacebookInit = new RSG.Promise(
                (accept, reject) =>
                {
                    if (_isFacebookInit)
                    {
                        accept();
                        return;
                    }

                    FacebookInit += didSucceed =>
                    {
                        if (didSucceed)
                        {
                            accept();
                        }
                        else
                        {
                            reject(new Exception("Facebook failed to initialize"));
                        }
                    };
                });

            return promiseFacebookInit;
        }

        private static void FacebookInitializeFailedCallback(FacebookSdkCallFailReason facebookSdkCallFailReason)
        {
            // On failure, every waiting promise gets false and is rejected, and then the event is
            // cleared so those handlers are dropped. _isFacebookInit stays false.
            Debug.LogWarningFormat("Failed to initialize Facebook SDK: {0}", facebookSdkCallFailReason);
            
            FacebookInit.SafeInvoke(false);
            FacebookInit = null;
        }

        private static void FacebookInitializedCallback(FacebookSdkInitializedResult facebookSdkInitializedResult)
        {
            Debug.Log("Facebook SDK initialized");
            // The flag is set before the event is raised, so any wait started from now on resolves
            // immediately. The handlers raised here resolve the promises that were already
            // pending.
            _isFacebookInit = true;
            FacebookInit.SafeInvoke(true);
            FacebookInit = null;
        }

        private static void OnPlayerAttributionReceived()
        {
            // Attribution data is read from meta state when the event fires and passed to the
            // event constructor together with the public id.
            PlayerAttributionEvent analyticsEvent = new PlayerAttributionEvent(PlayerMetaStateClientManager.PublicId, PlayerMetaStateClientManager.AttributionData);
            LogEvent(analyticsEvent, true);
        }

        public static void SendNotificationClickedEvent(int notificationId)
        {
            // This public entry point can run before anything else has called Init, so it
            // initialises first. The event is built only after WaitForPlayerMetaStateClientManager
            // resolves (called with 5f), so the public id is read once meta state is available.
            Init();

            PlayerMetaStateClientManager.WaitForPlayerMetaStateClientManager(5f).Done(
                delegate
                    {
                        NotificationClickedEvent notificationClickedEvent = new NotificationClickedEvent(PlayerMetaStateClientManager.PublicId)
                                                                                {
                                                                                    NotificationId = notificationId
                                                                                };
                        LogEvent(notificationClickedEvent, true);
                    });
        }

        /// <summary>
        /// Describes only the first item of the internal package. The currency is the package's
        /// price type name, and the purchase status and error come from the server response.
        /// </summary>
        private static void OnPurchasedInnerPackage(InternalStorePackageData internalStorePackageData, BuyInnerPackageResponse buyInnerPackageResponse, TriggeredByData triggeredByData)
        {
            // A null first item aborts the method with an error log that names the package id.
            BasePackageContentData basePackageContentData = internalStorePackageData.Items[0];
            if (basePackageContentData == null)
            {
                Debug.LogErrorFormat("There is no item in PackageId: {0}", internalStorePackageData.Id);
                return;
            }

            InnerPurchaseEvent innerPurchaseEvent = new InnerPurchaseEvent(PlayerMetaStateClientManager.PublicId)
            {
                JellyPackageID = internalStorePackageData.Id,
                CurrencyType = internalStorePackageData.PriceType.ToString(),
                CurrencyPrice = internalStorePackageData.Price,
                ItemName = basePackageContentData.Name,
                ItemType = basePackageContentData.Type,
                ItemAmount = basePackageContentData.Amount,
                PurchaseStatus = buyInnerPackageResponse.StatusCode.ToString(),
                InAppData = buyInnerPackageResponse.Error,
            };
            // The trigger data is optional. When it is absent, TriggeredBy and TriggeredByData
            // keep their defaults.
            if (triggeredByData != null)
            {
                innerPurchaseEvent.TriggeredBy = triggeredByData.TriggeredByType.ToString();
                innerPurchaseEvent.TriggeredByData = triggeredByData.Data;
            }

            LogEvent(innerPurchaseEvent, true);
        }

        private static void TryLogPurchaseEvent(float price)
        {
            // Requires a login response, both for the AppsFlyer event and for reading the DUP flag
            // below.
            if (MetaServerWrapper.LoginResponse == null)
            {
                return;
            }

            // The revenue is formatted with the invariant culture, so a price of 4.99 is sent as
            // "4.99" even on a device whose locale writes "4,99".
            Debug.Log("AppsFlyer: InApp purchase approved");
            AppsFlyer.trackRichEvent("InApp_Purchase", new Dictionary<string, string>()
                                                       {
                                                           {"ActionType", "Approve"},
                                                           {"af_revenue", price.ToString(CultureInfo.InvariantCulture)}
                                                       });

            // "first_iap" is sent to Facebook only when the login response's DUP flag is false.
            // The AppsFlyer purchase event above is sent either way.
            if (MetaServerWrapper.LoginResponse.DUP)
            {
                return;
            }

            LogFacebookEvent("first_iap");
        }

        private static void OnLocalPlayerControllerAssigned()
        {
            // Attaches the round-results handler to whichever controller is the local player when
            // this fires.
            PlayerControllerClient.Me.ReceivedRoundOverResults +=  OnReceivedRoundOverResults;
        }

        private static void OnEnteredLobby()
        {
            // Lobby enter and exit events carry only the common player fields that LogEvent fills
            // in.
            EnterLobbyEvent analyticsEvent = new EnterLobbyEvent(PlayerMetaStateClientManager.PublicId);
            LogEvent(analyticsEvent, true);
        }

        private static void OnExitedLobby()
        {
            ExitLobbyEvent analyticsEvent = new ExitLobbyEvent(PlayerMetaStateClientManager.PublicId);
            LogEvent(analyticsEvent, true);
        }

        private static void OnPopupOpened(IPopup popup)
        {
            // LastScreen is the name of the active Unity scene, not the meta screen type.
            // PopupType is the popup's Name.
            PopupOpenedEvent analyticsEvent = new PopupOpenedEvent(PlayerMetaStateClientManager.PublicId)
            {
                PopupType = popup.Name,
                LastScreen = SceneManager.GetActiveScene().name,
            };

            LogEvent(analyticsEvent, true);
        }

        private static void OnPopupClosed(IPopup popup, PopupTerminationType popupTerminationType)
        {
            // ActionTaken is the termination type name. The same handler also serves
            // ClickedConfirm.
            PopupClosedEvent analyticsEvent = new PopupClosedEvent(PlayerMetaStateClientManager.PublicId)
            {
                PopupType = popup.Name,
                ActionTaken = popupTerminationType.ToString()
            };

            LogEvent(analyticsEvent, true);
        }

        private static void OnArmoryAbilitySuccessfulUpgrade(ArmoryAbilitySuccessfulUpgradeData armoryAbilitySuccessfulUpgradeData)
        {
            // AppsFlyer receives "Ability_Upgrade" with no parameters before the internal event is
            // built.
            Debug.Log("AppsFlyer: Ability Upgraded");
            AppsFlyer.trackRichEvent("Ability_Upgrade", new Dictionary<string, string>());

            // Ability metadata is looked up by the upgraded item's id. Its unit type decides
            // whether the event reports "Army" or "Monster" and which slot category is used.
            DynamicAbilityMetadata dynamicAbilityMetadata = DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(armoryAbilitySuccessfulUpgradeData.UpgradeItemResponse.Id);
            bool isArmyUnitType = dynamicAbilityMetadata.UnitType.IsArmyUnitType();

            // At most the first three attribute upgrades are reported. With fewer than three, the
            // remaining parameter slots are left unset.
            ArmoryAbilityAttributeUpgradeData[] attributeUpgradeDatas = armoryAbilitySuccessfulUpgradeData.ArmoryAbilityAttributeDatas.Take(3).ToArray();

            ItemUpgradeEvent analyticsEvent = new ItemUpgradeEvent(PlayerMetaStateClientManager.PublicId)
                                                  {
                                                      AbilityType = armoryAbilitySuccessfulUpgradeData.UpgradeItemResponse.Id.ToString(),
                                                      AbilityLevel = armoryAbilitySuccessfulUpgradeData.UpgradeItemResponse.CurrentLevel,
                                                      UnitMetaType = isArmyUnitType ? "Army" : "Monster",
                                                      UnitType = dynamicAbilityMetadata.UnitType.ToString(),
                                                      AbilityCategoryType = AbilityUtil.GetAbilitySlotType(isArmyUnitType, dynamicAbilityMetadata.Slot).ToString(),
                                                      CurrencyType = "Coins", // always coins
                                                      CurrencyPrice = armoryAbilitySuccessfulUpgradeData.UpgradeData.Cash,
                                                  };

            // Each slot records the attribute type, its upgrade value, and a balance equal to
            // CurrentValue plus CurrentUpgradeValue, so a current value of 10 with an upgrade of 2
            // gives 12. Because the length checks are nested, slots are filled in order from 1 to
            // n.
            if (!attributeUpgradeDatas.IsNullOrEmpty())
            {
                if (attributeUpgradeDatas.Length >= 1)
                {
                    analyticsEvent.ItemParameter1 = attributeUpgradeDatas[0].Type.ToString();
                    analyticsEvent.UpgradeParameter1 = attributeUpgradeDatas[0].CurrentUpgradeValue;
                    analyticsEvent.BalanceParameter1 = attributeUpgradeDatas[0].CurrentValue + analyticsEvent.UpgradeParameter1;
                }

                if (attributeUpgradeDatas.Length >= 2)
                {
                    analyticsEvent.ItemParameter2 = attributeUpgradeDatas[1].Type.ToString();
                    analyticsEvent.UpgradeParameter2 = attributeUpgradeDatas[1].CurrentUpgradeValue;
                    analyticsEvent.BalanceParameter2 = attributeUpgradeDatas[1].CurrentValue + analyticsEvent.UpgradeParameter2;
                }

                if (attributeUpgradeDatas.Length >= 3)
                {
                    analyticsEvent.ItemParameter3 = attributeUpgradeDatas[2].Type.ToString();
                    analyticsEvent.UpgradeParameter3 = attributeUpgradeDatas[2].CurrentUpgradeValue;
                    analyticsEvent.BalanceParameter3 = attributeUpgradeDatas[2].CurrentValue + analyticsEvent.UpgradeParameter3;
                }
            }


            // The upgrade is sent immediately with the common player fields added.
            LogEvent(analyticsEvent, true);


        }

        private static void OnInprogressIapTransactionUpdatedEvent(PurchaseProgressEventArgs purchaseProgressEventArgs, InprogressIAPTransactionData inprogressIapTransactionData)
        {
            // Without transaction data the state is logged as an error and no event is sent.
            if (inprogressIapTransactionData == null)
            {
                Debug.LogErrorFormat("{0} , but inProgessIapTransactionData is NULL", purchaseProgressEventArgs.ProgressState);
                return;
            }

            InAppActionType? actionType = null;
            // Maps the progress state to an action type. InitiatePurchase, PurchaseAuth,
            // PurchaseSuccessful and VerificationSuccess log nothing. PurchaseStart maps to Open,
            // PurchaseCanceled to Cancel, PurchaseConsumeSuccess to Approve, and the four error
            // states to Fail.
            switch (purchaseProgressEventArgs.ProgressState)
            {
                case PurchaseProgressStateType.InitiatePurchase:
                case PurchaseProgressStateType.PurchaseAuth:
                case PurchaseProgressStateType.PurchaseSuccessful:
                case PurchaseProgressStateType.VerificationSuccess:
                    break;
                case PurchaseProgressStateType.PurchaseStart:
                    actionType = InAppActionType.Open;
                    break;
                case PurchaseProgressStateType.PurchaseCanceled:
                    actionType = InAppActionType.Cancel;
                    break;
                case PurchaseProgressStateType.PurchaseConsumeSuccess:
                    actionType = InAppActionType.Approve;
                    break;
                case PurchaseProgressStateType.PurchaseError:
                case PurchaseProgressStateType.VerificationError:
                case PurchaseProgressStateType.VerificationFailed:
                case PurchaseProgressStateType.PurchaseConsumeError:
                    actionType = InAppActionType.Fail;
                    break;
                default:
                    // A state not listed above throws from inside the store's event raise.
                    throw new ArgumentOutOfRangeException("purchaseProgressEventArgs", purchaseProgressEventArgs.ProgressState, null);
            }

            if (actionType == null)
            {
                return;
            }

            InAppPurchaseEvent analyticsEvent = new InAppPurchaseEvent(PlayerMetaStateClientManager.PublicId);
            // TrySetInAppPurchaseEvent leaves the fields unset when the package has no usable
            // first item. The event is logged in either case.
            TrySetInAppPurchaseEvent(actionType.Value, analyticsEvent, inprogressIapTransactionData, purchaseProgressEventArgs.ErrorMessage, purchaseProgressEventArgs.TransactionProduct.TransactionId);
            LogEvent(analyticsEvent, true);

            // Only an approved (consumed) purchase goes on to the AppsFlyer and Facebook purchase
            // tracking, using the package price.
            if (actionType == InAppActionType.Approve)
            {
                TryLogPurchaseEvent(inprogressIapTransactionData.IapStorePackageData.Price);
            }
        }

        private static void OnClientDisconnectedForcefully(ForcedDisconnectionType forcedDisconnectionType)
        {
            // ErrorType is the name of the forced disconnection type.
            ConnectionErrorEvent analyticsEvent = new ConnectionErrorEvent(PlayerMetaStateClientManager.PublicId)
            {
                ErrorType = forcedDisconnectionType.ToString()
            };    

            LogEvent(analyticsEvent, true);
        }

        private static void OnReceivedRoundOverResults(RoundOverPlayerResult roundOverPlayerResult, int mutationPoints)
        {
            // When the round gave no slot, crown or monster chest, nothing is logged and queued
            // round events are simply flushed.
            if (roundOverPlayerResult.ChestType == ChestType.Unknown && !roundOverPlayerResult.ReceivedCrownChest && !roundOverPlayerResult.ReceivedMonsterChest)
            {
                SubmitAllPendingEvents();
                return;
            }

            // AvailableSlotChests is the meta state's army chest count at the moment the results
            // are handled.
            ChestReceivedEvent chestReceivedEvent = new ChestReceivedEvent(PlayerMetaStateClientManager.PublicId)
            {
                SlotChestType = roundOverPlayerResult.ChestType.ToString(),
                AvailableSlotChests = PlayerMetaStateClientManager.ArmyChestsAmount,
                DidReceiveCrownChest = roundOverPlayerResult.ReceivedCrownChest,
                DidReceiveMonsterChest = roundOverPlayerResult.ReceivedMonsterChest,
                CrownPoints = roundOverPlayerResult.CrownPoints,
            };

            // The chest event is queued rather than sent, and then flushed together with the other
            // queued round events.
            LogEvent(chestReceivedEvent, false);
            SubmitAllPendingEvents();
        }

        private static void OnUnlockChest(int chestIndex)
        {
            // Chest data comes from the button row's entry at the given index. A null entry logs
            // nothing.
            ArmyChestData chestData = MonoSingleton<ArmyChestButtonRow>.instance[chestIndex].ChestData;
            if (chestData == null)
            {
                return;
            }

            ChestUnlockedEvent analyticsEvent = new ChestUnlockedEvent(PlayerMetaStateClientManager.PublicId)
            {
                SlotChestType = chestData.ChestType.ToString(),
                AvailableSlotChests = PlayerMetaStateClientManager.ArmyChestsAmount,
                UnlockTime = chestData.OpenEndTime, // Is timespan of unlock time
            };

            LogEvent(analyticsEvent, true);
        }

        private static void OnInnerStorePackagePurchaseRedeemed(InternalStorePackageData internalStorePackageData, BuyInnerPackageResponse buyInnerPackageResponse, TriggeredByData triggeredByData)
        {
            // Only successful responses are logged. A null response is treated the same as a
            // failed one.
            if (buyInnerPackageResponse == null || !buyInnerPackageResponse.IsOk)
            {
                return;
            }

            // The purchase is logged first. A chest bought with the package then gets its own
            // ChestOpenedEvent.
            OnPurchasedInnerPackage(internalStorePackageData, buyInnerPackageResponse, triggeredByData);

            if (buyInnerPackageResponse.ChestData != null)
            {
                OnOpenedPurchasedChest(buyInnerPackageResponse.ChestData);
            }
        }

        private static void OnIapPackageRedeemed(ProcessTransactionResponse processTransactionResponse)
        {
            // This handler logs only the chest that was granted. InAppPurchaseEvent comes from
            // OnInprogressIapTransactionUpdatedEvent instead.
            if (!processTransactionResponse.IsOk || processTransactionResponse.ChestData == null)
            {
                return;
            }

            OnOpenedPurchasedChest(processTransactionResponse.ChestData);
        }

        private static void OnOpenedPurchasedChest(ClaimChestData claimChestData)
        {
            // Both the claim and its inner chest data must be present.
            if (claimChestData == null || claimChestData.ChestData == null)
            {
                return;
            }

            // The chest type is the enum name. Gained items and newly unlocked items are
            // serialized to JSON strings.
            string chestTypeAbbreviation = claimChestData.ChestData.Type.ToString();
            string chestGainedAbilities = claimChestData.ChestData == null ? null : JsonUtil.Serialize(claimChestData.ChestData.Items);
            string unlockedAbilities = JsonUtil.Serialize(claimChestData.UnlockedItems);

            ChestOpenedEvent analyticsEvent = new ChestOpenedEvent(PlayerMetaStateClientManager.PublicId)
            {
                ChestType = chestTypeAbbreviation,
                TotalCoinsEarned = claimChestData.ChestData.Coins,
                TotalGemsEarned = claimChestData.ChestData.Gems,
                ChestGainedAbilities = chestGainedAbilities,
                NewAbilityTypes = unlockedAbilities,
            };

            LogEvent(analyticsEvent, true);
        }

        private static void OnOpenedChestWithGems(OpenedArmyChestWithGemsData openedArmyChestWithGemsData, OpenChestResponse openChestResponse)
        {
            // Unlike OnOpenedChest, no AppsFlyer event is sent here. RemainingTime and PaidGems
            // are added from the gem-opening data.
            string chestTypeAbbreviation = openChestResponse.ChestData.Type.ToString();
            string chestGainedAbilities = JsonUtil.Serialize(openChestResponse.ChestData.Items);
            string unlockedAbilities = JsonUtil.Serialize(openChestResponse.UnlockedItems);

            ChestOpenedEvent analyticsEvent = new ChestOpenedEvent(PlayerMetaStateClientManager.PublicId)
            {
                ChestType = chestTypeAbbreviation,
                TotalCoinsEarned = openChestResponse.ChestData.Coins,
                TotalGemsEarned = openChestResponse.ChestData.Gems,
                ChestGainedAbilities = chestGainedAbilities,
                NewAbilityTypes = unlockedAbilities,
                RemainingTime = openedArmyChestWithGemsData.RemainingTime,
                PaidGems = openedArmyChestWithGemsData.PaidGems
            };

            LogEvent(analyticsEvent, true);
        }

        private static void OnOpenedChest(OpenChestResponse openChestResponse)
        {
            string chestTypeAbbreviation = string.Empty;

            // The response subtype picks the label. Monster and crown responses use fixed labels,
            // while others use the chest data's type name. AppsFlyer gets "Chest_Open" with the
            // coarser Monster, Crown or Slot value.
            if (openChestResponse is OpenMonsterChestResponse)
            {
                Debug.Log("AppsFlyer: Chest opened - Monster");
                AppsFlyer.trackRichEvent("Chest_Open", new Dictionary<string, string>()
                                                       {
                                                           {"ChestType", "Monster"}
                                                       });
                chestTypeAbbreviation = "Monster";
            }
            else if (openChestResponse is OpenCrownChestResponse)
            {
                Debug.Log("AppsFlyer: Chest opened - Crown");
                AppsFlyer.trackRichEvent("Chest_Open", new Dictionary<string, string>()
                                                       {
                                                           {"ChestType", "Crown"}
                                                       });
                chestTypeAbbreviation = "Crown";
            }
            else
            {
                Debug.Log("AppsFlyer: Chest opened - Slot");
                AppsFlyer.trackRichEvent("Chest_Open", new Dictionary<string, string>()
                                                       {
                                                           {"ChestType", "Slot"}
                                                       });
                chestTypeAbbreviation = openChestResponse.ChestData.Type.ToString();
            }

            // Items and unlocked items are serialized the same way as for purchased chests, so
            // every chest-opened path produces the same JSON fields.
            string chestGainedAbilities = JsonUtil.Serialize(openChestResponse.ChestData.Items);
            string unlockedAbilities = JsonUtil.Serialize(openChestResponse.UnlockedItems);

            ChestOpenedEvent analyticsEvent = new ChestOpenedEvent(PlayerMetaStateClientManager.PublicId)
            {
                ChestType = chestTypeAbbreviation,
                TotalCoinsEarned = openChestResponse.ChestData.Coins,
                TotalGemsEarned = openChestResponse.ChestData.Gems,
                ChestGainedAbilities = chestGainedAbilities,
                NewAbilityTypes = unlockedAbilities,
            };

            LogEvent(analyticsEvent, true);
        }

        private static void TrySetInAppPurchaseEvent(InAppActionType actionType, InAppPurchaseEvent inAppPurchaseEvent, InprogressIAPTransactionData inprogressIapTransactionData, string errorMessage, string vendorTransactionId)
        {
            // The data, a non-empty item list and a non-null first item are all required.
            // Otherwise the event is left unchanged.
            if (inprogressIapTransactionData == null || inprogressIapTransactionData.IapStorePackageData.Items.IsNullOrEmpty() || inprogressIapTransactionData.IapStorePackageData.Items[0] == null)
            {
                return;
            }

            // ItemType and ItemAmount describe only the first item, while ItemTypeAmount holds the
            // JSON of every item in the package.
            BasePackageContentData basePackageContentData = inprogressIapTransactionData.IapStorePackageData.Items[0];
            string itemTypeAmount = JsonUtil.Serialize(inprogressIapTransactionData.IapStorePackageData.Items);

            if (inprogressIapTransactionData.TriggeredByData != null)
            {
                inAppPurchaseEvent.TriggeredBy = inprogressIapTransactionData.TriggeredByData.TriggeredByType.ToString();
                inAppPurchaseEvent.TriggeredByData = inprogressIapTransactionData.TriggeredByData.Data;
            }

            inAppPurchaseEvent.ActionType = actionType.ToString();
            inAppPurchaseEvent.VendorPackageID = inprogressIapTransactionData.IapStorePackageData.ExternalCode;
            inAppPurchaseEvent.InfraTransactionID = inprogressIapTransactionData.TransactionId;
            inAppPurchaseEvent.VendorTransactionID = vendorTransactionId;
            inAppPurchaseEvent.JellyPackageID = inprogressIapTransactionData.IapStorePackageData.Id;
            inAppPurchaseEvent.ItemPrice = inprogressIapTransactionData.IapStorePackageData.Price;
            inAppPurchaseEvent.ItemType = basePackageContentData.Name;
            inAppPurchaseEvent.ItemAmount = basePackageContentData.Amount;
            // The progress event's error message is stored in InAppData. It is null or empty for
            // states without an error.
            inAppPurchaseEvent.InAppData = errorMessage;
            inAppPurchaseEvent.ItemTypeAmount = itemTypeAmount;
        }

        private static void OnSessionEnded()
        {
            // The end event is sent immediately, and then anything still queued is flushed.
            LogEndSessionEvent();
            SubmitAllPendingEvents();
        }

        private static void OnSessionStarted()
        {
            // A session start is logged only once a login response and player meta state exist.
            if (MetaServerWrapper.LoginResponse == null || PlayerMetaStateClientManager.ClientInstance == null)
            {
                return;
            }

            LogStartSessionEvent();
            TryLogFirstLoginEvent(MetaServerWrapper.LoginResponse);
        }

        private static void TryLogFirstLoginEvent(LoginResponse loginResponse)
        {
            // Only a first login sends "first_load" to Facebook and "Player_Created" to AppsFlyer.
            if (!loginResponse.IsFirstLogin)
            {
                return;
            }

            LogFacebookEvent("first_load");

            Debug.Log("AppsFlyer: Player created");
            AppsFlyer.trackRichEvent("Player_Created", new Dictionary<string, string>());
        }

        private static void OnNameSet(string playerName)
        {
            // The chosen name is logged as a set-once player property event.
            CobraPlayerSetOnceEvent analyticsEvent = new CobraPlayerSetOnceEvent(PlayerMetaStateClientManager.PublicId)
            {
                name = playerName,
            };

            LogEvent(analyticsEvent, true);
        }

        private static void LogEndSessionEvent()
        {
            // This is the same guard as in OnSessionStarted. Without a login or meta state, no end
            // event is sent.
            if (MetaServerWrapper.LoginResponse == null || PlayerMetaStateClientManager.ClientInstance == null)
            {
                return;
            }

            // Session totals come from ClientSessionManager and chest counts from meta state by
            // chest type. Monster and star chests are reported as 1 or 0 from their flags.
            EndSessionEvent sessionEndEvent = new EndSessionEvent(PlayerMetaStateClientManager.PublicId)
            {
                EnterLobbyCount = ClientSessionManager.EnterLobbyCounter,
                SessionDuration = ClientSessionManager.SessionLength,
                TotalRoundsInSession = ClientSessionManager.TotalRoundsInSession,
                TotalWinsInSession = ClientSessionManager.TotalWinsInSession,
                TotalCoinsEarned = ClientSessionManager.TotalCoinsEarned,
                TotalGemsEarned = ClientSessionManager.TotalGemsEarned,
                GemsUsedInSession = ClientSessionManager.GemsUsedInSession,
                CoinsUsedInSession = ClientSessionManager.CoinsUsedInSession,
                AvailableFreeChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Free),
                AvailableCommonChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Basic),
                AvailableLimitedChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Common),
                AvailableRareChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Rare),
                AvailableUniquehests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Epic),
                AvailableExtraordinaryChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Legendary), 
                AvailableMonsterChests = PlayerMetaStateClientManager.HasMonsterChest ? 1 : 0,
                AvailableStarChests = PlayerMetaStateClientManager.HasStarChest ? 1 : 0,
            };

            LogEvent(sessionEndEvent, true);
        }

        private static void LogStartSessionEvent()
        {
            // Update player data
            CobraPlayerAddEvent cobraPlayerAddLogin = new CobraPlayerAddEvent(PlayerMetaStateClientManager.PublicId)
                                     {
                                         LoginCount = 1
                                     };

            // A player-add event carrying LoginCount = 1 is sent before the StartSessionEvent,
            // which records device, OS, language, time zone, chest counts, connection type and
            // tutorial status.
            LogEvent(cobraPlayerAddLogin, true);

            // Log session start
            StartSessionEvent sessionStartEvent = new StartSessionEvent(PlayerMetaStateClientManager.PublicId)
                                                  {
                                                      PlayerID = PlayerMetaStateClientManager.PublicId,
                                                      TimeZone = TimeZone.CurrentTimeZone.StandardName,
                                                      Device = SystemInfo.deviceModel,
                                                      OperatingSystem = SystemInfo.operatingSystem,
                                                      SystemLanguage = Application.systemLanguage.ToString(),
                                                      PlayerName = PlayerMetaStateClientManager.PlayerName,
                                                      AvailableFreeChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Free),
                                                      AvailableCommonChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Basic),
                                                      AvailableLimitedChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Common),
                                                      AvailableRareChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Rare),
                                                      AvailableUniqueChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Epic),
                                                      AvailableExtraordinaryChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Legendary),
                                                      AvailableMonsterChests = PlayerMetaStateClientManager.HasMonsterChest ? 1 : 0,
                                                      AvailableStarChests = PlayerMetaStateClientManager.HasStarChest ? 1 : 0,
                                                      ConnectionType = InternetChecker.GetConnectionType(),
                                                      IsOnTutorial = TutorialFlowManager.IsTutorialActive,
                                                  };

            // The start event goes out immediately, like the player-add event before it.
            LogEvent(sessionStartEvent, true);
        }

        private static void OnActiveSceneChanged(Scene previousScene, Scene scene)
        {
            // Only the scene at build index 2 enables the round listeners, and any other scene
            // removes them.
            if (scene.buildIndex == 2)
            {
                SubscribeToRoundEvents();
            }
            else
            {
                // Removing a handler that was never added is a no-op for C# events, so this is
                // harmless outside round scenes.
                ClearRoundEventListeners();
            }

            // Every scene change flushes queued events, including round events queued by the
            // handlers below.
            SubmitAllPendingEvents();
        }

        private static void SubscribeToRoundEvents()
        {
            // These hooks are active only while the scene at build index 2 is loaded.
            GameRunningState.RoundStartedClient += OnRoundStartedClient;
            NetworkedSegmentManager.ClientJoinedActiveRound += OnClientJoinedRound;
        }

        private static void ClearRoundEventListeners()
        {
            GameRunningState.RoundStartedClient -= OnRoundStartedClient;
            NetworkedSegmentManager.ClientJoinedActiveRound -= OnClientJoinedRound;
        }

        private static void OnClientJoinedRound()
        {
            // The join time is not logged while the tutorial is active or when no state machine
            // exists.
            if (CobraStateMachine.Instance == null || TutorialFlowManager.IsTutorialActive)
            {
                return;
            }

            // The elapsed time is the round length minus the remaining time, formatted as
            // zero-padded mm:ss. For example, a RoundTime of 300 with 185 remaining gives 115
            // seconds, or "01:55".
            TimeSpan timeSpan = TimeSpan.FromSeconds(MonoSingleton<GlobalConfigManager>.instance.RoundTime - RoundTimeManager.Instance.RemainingTimeSyncVar);
            string timeSpanString = string.Format("{0}:{1}", timeSpan.Minutes.ToString().PadLeft(2, '0'), timeSpan.Seconds.ToString().PadLeft(2, '0'));

            JoinRoundEvent analyticsEvent = new JoinRoundEvent(PlayerMetaStateClientManager.PublicId)
            {
                TimeWhenJoinedRound = timeSpanString,
                GameState = CobraStateMachine.Instance.GameState.ToString(),
            };

            // The join event is queued and sent at the next flush.
            LogEvent(analyticsEvent, false);
        }

        private static void OnRoundStartedClient()
        {
            // A local controller with a unit selection controller is required, and nothing is
            // logged during the tutorial.
            if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.UnitSelectionControllerClient == null || TutorialFlowManager.IsTutorialActive)
            {
                return;
            }

            // Team is "Monster" or "Army" depending on the selection controller.
            StartRoundEvent analyticsEvent = new StartRoundEvent(PlayerMetaStateClientManager.PublicId)
            {
                Team = PlayerControllerClient.Me.UnitSelectionControllerClient.IsMonsterSelection ? "Monster" : "Army",
            };

            LogEvent(analyticsEvent, false);
        }

        private static void OnLocalUnitSpawned()
        {
            // The local controller, its unit and the network manager must all exist, and nothing
            // is logged during the tutorial.
            if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null || WelrenexNetworkManager.Instance == null || TutorialFlowManager.IsTutorialActive)
            {
                return;
            }

            const string Army = "Army";
            const string Monster = "Monster";

            BaseUnit unit = PlayerControllerClient.Me.Unit;

            // Mounted unit types produce no ChooseUnitEvent.
            if (unit.Type.IsMountedUnitType())
            {
                return;
            }

            // The main and secondary ability slot indices depend on whether the unit is on the
            // army side. They index into the unit's equipped items.
            int mainAbilityIndex = AbilityUtil.GetMainAbilityIndex(unit.IsArmy);
            int secondaryAbilityIndex = AbilityUtil.GetSecondaryAbilityIndex(unit.IsArmy);

            PlayerMetaStateManager playerMetaState = PlayerMetaStateClientManager.ClientInstance;
            // Equipped items are looked up by the spawned unit's type. If there are none, an error
            // is logged and nothing is sent.
            UnitEquippedItems unitEquippedItems = playerMetaState.GetEquippedItems(PlayerControllerClient.Me.Unit.Type);
            if (unitEquippedItems == null)
            {
                Debug.LogErrorFormat("Tried to Log ChooseUnitEvent, for UnitType: {0}, but equipped items is null", unit.Type);
                return;
            }

            // An ability level is 0 when meta state has no armory data for it. Available units and
            // abilities are sent as JSON arrays of enum names.
            ChooseUnitEvent analyticsEvent = new ChooseUnitEvent(PlayerMetaStateClientManager.PublicId)
            {
                Team = unit.IsArmy ? Army : Monster,
                UnitType = unit.Type.ToString(),
                ChangedWeapon = PlayerMetaStateClientManager.DidRecentlyChangeAbilityForUnit(unit.Type),
                MainAbilityType = unitEquippedItems[mainAbilityIndex].ToString(),
                MainAbilityNew = PlayerMetaStateClientManager.DidRecentlyUnlockedAbility(unitEquippedItems[mainAbilityIndex]),
                MainAbilityLevel = playerMetaState.GetArmoryItemDataById(unitEquippedItems[mainAbilityIndex]) == null ? 0 : playerMetaState.GetArmoryItemDataById(unitEquippedItems[mainAbilityIndex]).Level,
                SecondaryAbilityType = unitEquippedItems[secondaryAbilityIndex].ToString(),
                SecondaryAbilityNew = PlayerMetaStateClientManager.DidRecentlyUnlockedAbility(unitEquippedItems[secondaryAbilityIndex]),
                SecondaryAbilityLevel = playerMetaState.GetArmoryItemDataById(unitEquippedItems[secondaryAbilityIndex]) == null ? 0 : playerMetaState.GetArmoryItemDataById(unitEquippedItems[secondaryAbilityIndex]).Level,
                IsAutoSelect = PlayerControllerClient.Me.UnitSelectionControllerClient.IsAutoSelect,
                NumPlayUnitType = UnitManager.RoundUnitPlayCounterDictionary[unit.Type],
                UnitsAvailable = JsonUtil.Serialize(PlayerMetaStateClientManager.AvailableUnits.Select(x => x.ToString())),
                AbilitiesAvailable = JsonUtil.Serialize(PlayerMetaStateClientManager.ClientInstance.GetAvailableAbilities().Select(x => x.ToString())),
            };

            // The choose-unit event is queued, not sent immediately.
            LogEvent(analyticsEvent, false);
        }

        private static void SubmitAllPendingEvents()
        {
            // Forwards to the manager's flush of queued events.
            _analyticsManager.SubmitAllPendingEvents();
        }

        private static void LogEvent(AbstractAnalyticsEvent analyticsEvent, bool immediate = false)
        {
            // Every event needs a session id. Events raised before login are dropped with an
            // error, even when analytics is disabled.
            if (string.IsNullOrEmpty(ClientSessionManager.SessionId))
            {
                Debug.LogErrorFormat("SessionId not yet set. Client did not properly login yet. Cannot log event: {0}", analyticsEvent.EventName);
                return;
            }

            // Only player events, meaning subtypes of CobraAbstractPlayerEvent, receive the
            // session and player fields.
            CobraAbstractPlayerEvent cobraAbstractPlayerEvent = analyticsEvent as CobraAbstractPlayerEvent;
            if (cobraAbstractPlayerEvent != null)
            {
                PopulateCobraBasePlayerEventData(cobraAbstractPlayerEvent);
            }

            // When the analytics manager is missing, events are dropped silently after they have
            // been populated.
            if (_analyticsManager == null)
            {
                return;
            }

            // Immediate events go out through LogImmediateEvent. The rest are queued until
            // SubmitAllPendingEvents runs.
            if (immediate)
            {
                _analyticsManager.LogImmediateEvent(analyticsEvent);
            }
            else
            {
                _analyticsManager.LogEvent(analyticsEvent);
            }
        }

        private static void PopulateCobraBasePlayerEventData(CobraAbstractPlayerEvent cobraAbstractPlayerEvent)
        {
            if (cobraAbstractPlayerEvent == null)
            {
                Debug.LogError("Unable to PopulateCobraBasePlayerEventData, since CobraAbstractPlayerEvent is null");
                return;
            }

            // The session id, rank, arena, platform and bundle version are set for every player
            // event that gets this far.
            cobraAbstractPlayerEvent.SessionID = ClientSessionManager.SessionId;

            cobraAbstractPlayerEvent.PlayerRank = PlayerMetaStateClientManager.PlayerRank;
            cobraAbstractPlayerEvent.CurrentArena = PlayerMetaStateClientManager.Arena;
            cobraAbstractPlayerEvent.ApplicationPlatform = ClientSessionManager.ApplicationPlatform;
            cobraAbstractPlayerEvent.Version = VersionUtil.GetBundleVersion();

            // Coin and gem balances need meta state and its player data. Without them an error is
            // logged and the balances keep their defaults.
            if (PlayerMetaStateClientManager.ClientInstance == null || PlayerMetaStateClientManager.ClientInstance.PlayerData == null)
            {
                Debug.LogError("Unable to populate coins and gems balance, since PlayerMetaStateClientManager.ClientInstance or PlayerMetaStateClientManager.ClientInstance.PlayerData is null");
                return;
            }

            cobraAbstractPlayerEvent.CoinsBalance = PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash;
            cobraAbstractPlayerEvent.GemsBalance = PlayerMetaStateClientManager.ClientInstance.PlayerData.Gems;
        }
    }
}
