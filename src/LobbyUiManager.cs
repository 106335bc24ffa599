/*
 * Drives lobby entry: on start it prepares resources, shows the name prompt and lobby tutorial
 * when needed, then shows the level-up and promotional popups from the login response. Showing the
 * lobby subscribes to store purchase events, which open the chest unlock screen for any purchase
 * that returns a chest. It also subscribes to top-bar screen changes, which keep this object
 * active only on the lobby screen. Those subscriptions are removed on destroy, when ExitedLobby
 * fires. If no login response exists at init, the first scene is loaded instead.
 */
using Assets.Scripts.Lobby;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.UI.PromotionalPopup;
using Analytics.Events.Objects;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LobbyUiManager : MonoSingleton<LobbyUiManager>
{
    [SerializeField]
    [Header("Screens")]
    private Assets.Scripts.UI.LobbyUI _lobbyCanvas;

    [SerializeField]
    private EnterNameCanvas _enterNameCanvas;

    [SerializeField]
    [Tooltip("The chest unlocking screen")]
    private ChestUnlockUi _chestUnlockUi;

    public ChestUnlockUi ChestUnlockUi { get { return _chestUnlockUi; } }

    public static event System.Action EnteredLobby;
    public static event System.Action ExitedLobby;

    public EnterNameCanvas EnterNameCanvas { get { return _enterNameCanvas; } }

    void Start()
    {
        GameResourceManager.Init();
        // The name prompt is shown here only when the tutorial is disabled and the server has no
        // name on record.
        if (!StaticConfigurationManager.ClientConfiguration.TutorialEnabled
            && string.IsNullOrEmpty(MetaServerWrapper.LoginResponse.Name))
        {
            DisplaySetNamePopup();
        }

        DisplayLobby();
        // The lobby opens after each login, so a lobby tutorial phase left to play starts here (from the
        // waiting phase there is no next one).
        if (TutorialFlowManager.IsTutorialActive
            && TutorialFlowManager.CurrentTutorialLobbyPhase != LobbyTutorialPhase.Completed
            && TutorialFlowManager.CurrentTutorialLobbyPhase != LobbyTutorialPhase.WaitingForGamePhaseCompletion)
        {
            TutorialFlowManager.instance.StartLobbyFlow();
        }
        // The level-up popup comes first, then each promotional popup in the order received; a
        // null list shows none.
        TryShowUpgradePopup();
        foreach (var promotionalPopupData in MetaServerWrapper.LoginResponse.PromotionalPopups ?? new PromotionalPopupData[0])
        {
            PromotionalPopupManager.instance.ShowPopup(promotionalPopupData);
        }
    }

    void TryShowUpgradePopup()
    {
        // With no arena unlock data in the login response, no level-up popup is shown.
        var arenaUnlocks = MetaServerWrapper.LoginResponse.ArenaUnlocks;
        if (arenaUnlocks == null)
        {
            return;
        }

        LeveledUpPopup.instance.ShowInLobby(arenaUnlocks);
    }

    void OnInnerStorePackageRedeemed(InternalStorePackageData internalStorePackageData, BuyInnerPackageResponse buyInnerPackageResponse, TriggeredByData triggeredByData)
    {
        // Only successful purchases that carry nested chest data open the unlock screen; a missing
        // level at any point returns silently.
        if (buyInnerPackageResponse == null || !buyInnerPackageResponse.IsOk)
        {
            return;
        }

        if (buyInnerPackageResponse.ChestData == null || buyInnerPackageResponse.ChestData.ChestData == null)
        {
            return;
        }

        ShowChestUnlock(buyInnerPackageResponse.ChestData.ChestData);
    }

    void OnIapPackageRedeemed(ProcessTransactionResponse processTransactionResponse)
    {
        // Same filtering as the inner-store handler, applied to in-app purchases.
        if (processTransactionResponse == null || !processTransactionResponse.IsOk)
        {
            return;
        }

        if (processTransactionResponse.ChestData == null || processTransactionResponse.ChestData.ChestData == null)
        {
            return;
        }

        ShowChestUnlock(processTransactionResponse.ChestData.ChestData);
    }

    public void DisplayLobby()
    {
        _lobbyCanvas.gameObject.SetActive(true);
        // These subscriptions are undone in InternalOnDestroy.
        MetaTopBarUIManager.instance.ChangeInMetaScreen += OnChangeInMetaScreen;
        StoreManager.IapPackageRedeemed += OnIapPackageRedeemed;
        StoreManager.InnerStorePackageRedeemed += OnInnerStorePackageRedeemed;
        // The session's lobby entry count goes up before EnteredLobby listeners are told of the
        // entry.
        ClientSessionManager.EnterLobbyCounter++;
        EnteredLobby.SafeInvoke();
    }

    public void ShowChestUnlock(ChestData chestData)
    {
        _chestUnlockUi.Show(chestData);
    }

    public void DisplaySetNamePopup()
    {
        // A name already held by the login response is not asked for again; the call is logged and
        // ignored.
        if (!string.IsNullOrEmpty(MetaServerWrapper.LoginResponse.Name))
        {
            Debug.LogWarningFormat("Name already set. SetName popup should not be displayed");
            return;
        }

        _enterNameCanvas.DisplaySetName();
    }

    protected override void InternalInit()
    {
        // Without a login response the lobby has no data to show, so scene index 0 is loaded
        // instead.
        if (MetaServerWrapper.LoginResponse == null)
        {
            SceneManager.LoadScene(0);
        }
    }

    public void OnChangeInMetaScreen(MetaScreenType metaScreenType, TriggeredByData triggeredByData, ScreenNavigationData navigationData)
    {
        // Deactivating this object on other meta screens hides it while the event subscriptions
        // stay in place.
        gameObject.SetActive(metaScreenType == MetaScreenType.Lobby);
    }

    protected override void InternalOnDestroy()
    {
        ExitedLobby.SafeInvoke();
        StoreManager.IapPackageRedeemed -= OnIapPackageRedeemed;
        StoreManager.InnerStorePackageRedeemed -= OnInnerStorePackageRedeemed;

        // The top bar singleton may already be gone during teardown, so it is checked before
        // unsubscribing.
        if (MetaTopBarUIManager.instance != null)
        {
            MetaTopBarUIManager.instance.ChangeInMetaScreen -= OnChangeInMetaScreen;
        }
    }
}
