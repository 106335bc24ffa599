/*
 * Drives the in-game HUD from one scene object. Other code calls it to show or hide the loading,
 * respawn, waiting, minimap and button screens. It also reacts to three outside sources. Realtime
 * messages open or close squad invites and pass matchmaking details to the network manager. Armory
 * events hide this canvas while unit selection is visible and forward the chosen unit to the local
 * player's selection controller, and a restart-round state change shows the loading screen on
 * clients. InternalInit caches the root canvas and, when there is no login response, shows the
 * name entry screen and saves each edited name to PlayerPrefs for GetName to read back.
 */
using System;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Social;
using Assets.Scripts.Social.Data;
using Assets.Scripts.Social.Data.Types;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.UI;
using Assets.Scripts.UI.MiniMap;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using UnityEngine;
using UnityEngine.UI;

public class GameUIManager : MonoSingleton<GameUIManager>
{
    [SerializeField] private NetworkUI _nameSelectionScreen;
    [SerializeField] private RespawnUI _deathScreen;
    [SerializeField] private GameObject _waitingForPlayersScreen;
    [SerializeField] private Transform _unitCanvasContainer;
    [SerializeField] private LoadingUI _loadingScreen;
    [SerializeField] private Text _versionText;
    [SerializeField] private Canvas _joystickCanvas;
    [SerializeField] private MiniMapUi _miniMapUi;
    [SerializeField] private Button _returnToLobbyButton;
    [SerializeField] private SuicideButton _suicideButton;
    [SerializeField] private InGameAnnouncement _inGameAnnouncement;
    [SerializeField] private InGameSquadInvitePopup _inGameSquadInvitePopup;
       
    private const string NICKNAME_KEY = "Nickname";
    private const string DEFAULT_NICKNAME = "Noob";
    private const string ENTER_NAME_TEXT = "ENTER USERNAME";

    private NetworkUI _networkUi;
    private Canvas _canvas;

    /// <summary>
    /// Returns the name screen only after InternalInit found no login response; otherwise the
    /// backing field stays null, which is why HideNetworkUi checks it first.
    /// </summary>
    public NetworkUI NameSelectionScreen
    {
        get { return _networkUi; }
    }

    public MiniMapUi MiniMapUi
    {
        get { return _miniMapUi; }
    }

    public InGameAnnouncement InGameAnnouncement
    {
        get { return _inGameAnnouncement; }
    }

    public LoadingUI LoadingScreen
    {
        get { return _loadingScreen; }
    }

    public Transform UnitCanvasContainer
    {
        get { return _unitCanvasContainer; }
    }

    /// <summary>
    /// Both subscriptions here are to static events, so InternalOnDestroy must remove them or the
    /// handlers would keep firing on a destroyed object.
    /// </summary>
    private void Start()
    {
        RealtimeMessageManager.RealtimeMessageReceived += OnRealtimeMessageReceived;
        
        SetVersion();
        SubscribeToArmoryUiManager();
        
        CobraStateMachine.GameStateChanged += OnGameStateChanged;
    }

    /// <summary>
    /// Asks for confirmation before leaving; only a Yes click loads the preloader scene, and No
    /// does nothing further.
    /// </summary>
    public void ReturnToLobby()
    {
        var popupRequest = new BasicTextPopupRequest("Are you sure?", "Do you wish to return to lobby?",
            PopupButtonType.YesNo, "return to lobby");
        popupRequest.BackgroundClickCloses = true;
        
        popupRequest.YesNoClickedCallback = (request, didClickYes) =>
        {
            if (!didClickYes)
                return;
            
            Scenes.ReturnToPeloaderScene();
        };
        PopupManager.instance.ShowPopup(popupRequest);
    }

    /// <summary>
    /// Only clients react, and only to RestartRound; every other state, and any state change on a
    /// non-client, is ignored.
    /// </summary>
    private void OnGameStateChanged(GameStateType gameStateType)
    {
        if (!WelrenexNetworkManager.IsClient || gameStateType != GameStateType.RestartRound)
        {
            return;
        }
        
        ShowLoading();
    }

    /// <summary>
    /// Squad messages open the invite popup for Invite and close it for Cancel, and matchmake
    /// messages connect straight to the given game server; other message types and other squad
    /// reasons fall through with no effect.
    /// </summary>
    private void OnRealtimeMessageReceived(RealtimeMessage realtimeMessage)
    {
        var messageType = realtimeMessage.Type;
        switch (messageType)
        {
            case RealtimeMessageType.Squad:
                if (realtimeMessage.SquadMessage.Reason == RealtimeSquadDataType.Invite)
                {
                    ShowInGameSquadInvitePopup(realtimeMessage.SquadMessage.Name, realtimeMessage.SquadMessage.PublicId, realtimeMessage.SquadMessage.Timeout);
                }
                else if (realtimeMessage.SquadMessage.Reason == RealtimeSquadDataType.Cancel)
                { 
                    _inGameSquadInvitePopup.Close();
                }
                
                break;
            case RealtimeMessageType.Matchmake:
                var matchmakeConnection = realtimeMessage.Matchmake;
                WelrenexNetworkManager.ConnectToGameServer(matchmakeConnection.ServerUrl, matchmakeConnection.Port, matchmakeConnection.GameSessionId, matchmakeConnection.PlayerSessionId);
                break;
        }
    }
    
    /// <summary>
    /// Returns without subscribing when no armory manager exists yet, so in that case no
    /// unit-selection events reach this object.
    /// </summary>
    private void SubscribeToArmoryUiManager()
    {
        if (ArmoryUiManager.instance == null)
            return;
        
        ArmoryUiManager.instance.VisibilityChanged += OnUnitSelectionVisibilityChanged;
        ArmoryUiManager.instance.UnitSelected += OnUnitSelected;

        ArmoryUiManager.instance.SelectedUnitTypeChanged += OnSelectedUnitTypeChanged;
    }

    /// <summary>
    /// Only monster unit types override the local player's selection as the armory choice changes;
    /// any other type returns here without effect.
    /// </summary>
    private void OnSelectedUnitTypeChanged(UnitType unitType, UnitEquippedItems unitEquippedItems)
    {
        if (!UnitTypeExtensions.IsUnitTypeMonster(unitType))
            return;
        
        var localPlayer = PlayerControllerClient.Me;
        if (!localPlayer)
        {
            Debug.LogError("No local player controller found!");
            return;
        }

        localPlayer.UnitSelectionControllerClient.OverrideSelectedUnit(unitType, unitEquippedItems);
    }

    /// <summary>
    /// Hides the armory before passing the choice to the local player's selection controller; with
    /// no local player it logs an error and leaves the armory open.
    /// </summary>
    private void OnUnitSelected(UnitType unitType, UnitEquippedItems unitEquippedItems)
    {
        var localPlayer = PlayerControllerClient.Me;
        if (!localPlayer)
        {
            Debug.LogError("No local player controller found!");
            return;
        }

        ArmoryUiManager.instance.Hide();
        localPlayer.UnitSelectionControllerClient.SelectUnit(unitType, unitEquippedItems);
    }

    /// <summary>
    /// Hides this canvas while unit selection is visible and restores it when selection closes,
    /// except during RoundOver or before the state machine exists, when the canvas is left as it
    /// is.
    /// </summary>
    private void OnUnitSelectionVisibilityChanged(bool isUnitSelectionVisible)
    {
        if (CobraStateMachine.Instance == null || CobraStateMachine.Instance.GameState == GameStateType.RoundOver)
            return;
        
        SetActive(!isUnitSelectionVisible);
    }

    /// <summary>
    /// Each frame Escape is pressed opens another return-to-lobby confirmation.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ReturnToLobby();
        }
    }

    /// <summary>
    /// Builds a configuration manager from the shared settings data on every call, then shows
    /// either the full version string or only the bundle version, as the client configuration's
    /// FullVersionInformation flag selects.
    /// </summary>
    public void SetVersion()
    {
        var manager = new ConfigurationManager(ConfigurationSettings.Instance.Data);
        var clientConfiguration = manager.GetConfiguration<ClientConfiguration>();
        _versionText.text = clientConfiguration.FullVersionInformation
            ? VersionUtil.GetFullVersion()
            : VersionUtil.GetBundleVersion();
    }

    public void ShowLoading()
    {
        _loadingScreen.SetActive(true);
    }

    public void HideLoading()
    {
        _loadingScreen.SetActive(false);
    }

    /// <summary>
    /// The seconds value goes to the death screen's countdown unchanged; HideRespawn stops that
    /// countdown.
    /// </summary>
    public void ShowRespawn(int time)
    {
        _deathScreen.StartCountdown(time);
    }

    public void HideRespawn()
    {
        _deathScreen.StopCountdown();
    }

    public void HideNetworkUi()
    {
        if (_networkUi == null)
        {
            return;
        }

        _networkUi.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns the nickname stored by SaveName, or the default when none has been stored.
    /// </summary>
    public string GetName()
    {
        return PlayerPrefs.GetString(NICKNAME_KEY, DEFAULT_NICKNAME);
    }

    public void ShowWaitingForPlayers()
    {
        _waitingForPlayersScreen.SetActive(true);
    }

    public void HideWaitingForPlayers()
    {
        _waitingForPlayersScreen.SetActive(false);
    }

    public void SetMiniMap(bool isVisible)
    {
        _miniMapUi.SetVisibility(isVisible);
    }

    public void SetSuicideButton(bool isVisible)
    {
        _suicideButton.SetShouldDisplay(isVisible);
    }

    public void SetReturnToLobbyButton(bool isVisible)
    {
        _returnToLobbyButton.gameObject.SetActive(isVisible);
    }

    private void ShowInGameSquadInvitePopup(string playerName, string playerId, float timeout)
    {
        _inGameSquadInvitePopup.Show(playerName, playerId, timeout);
    }

    /// <summary>
    /// Enables or disables the canvas cached in InternalInit, so it relies on InternalInit having
    /// run; each change is logged.
    /// </summary>
    public void SetActive(bool isActive)
    {
        _canvas.enabled = isActive;
        Debug.LogFormat("UI canvas state: {0}.", isActive);
    }

    private void SaveName(string username)
    {
        PlayerPrefs.SetString(NICKNAME_KEY, username);
        PlayerPrefs.Save();
    }

    protected override void InternalInit()
    {
        // The canvas comes from the hierarchy root, not from this object, so SetActive toggles
        // that root canvas.
        _canvas = transform.root.GetComponent<Canvas>();

        // Without a login response the loading screen is hidden and the name entry screen is shown
        // instead. Each finished edit of its name field is saved through SaveName.
        if (MetaServerWrapper.LoginResponse == null)
        {
            HideLoading();
            _networkUi = _nameSelectionScreen;
            _networkUi.gameObject.SetActive(true);
            _networkUi.NameField.onEndEdit.AddListener(SaveName);
        }
    }

    /// <summary>
    /// Armory handlers are removed only if the armory manager still exists; the two static event
    /// handlers are always removed.
    /// </summary>
    protected override void InternalOnDestroy()
    {
        if (ArmoryUiManager.instance != null)
        {
            ArmoryUiManager.instance.VisibilityChanged -= OnUnitSelectionVisibilityChanged;
            ArmoryUiManager.instance.UnitSelected -= OnUnitSelected;

            ArmoryUiManager.instance.SelectedUnitTypeChanged -= OnSelectedUnitTypeChanged;
        }
        
        CobraStateMachine.GameStateChanged -= OnGameStateChanged;
        
        RealtimeMessageManager.RealtimeMessageReceived -= OnRealtimeMessageReceived;
    }
}
