/*
 * Boot scene logic: command-line flags decide between starting a server build straight into the
 * game scene or starting a client. On the client it checks maintenance mode, then logs in to the
 * meta server, using a push token if one arrives within five seconds. After login it sets up
 * tutorial state, the store and realtime messaging and loads the meta scene. After the load it
 * fades out the preloader canvas, shows any new server message and unloads the preloader scene.
 */
using Analytics;
using Analytics.Events.Objects;
using Assets.Scripts.Analytics;
using Assets.Scripts.Configurations;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Social;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.Utils;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using MideRel.ServerComms.GameServerComms;
using System;
using System.Collections;
using System.Collections.Generic;
using Types;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PreloaderFlow : MonoBehaviour
{
    private const string SRDEBUGGER_GAMEOBJECT_NAME = "SRDebugger";

    [SerializeField]
    private Text _statusText;

    [SerializeField]
    private CanvasGroup _canvasGroup;

    /// <summary>
    /// PlayerPrefs key holding the last client message the player confirmed, so each distinct
    /// message is shown until it is confirmed.
    /// </summary>
    private const string CLIENT_MESSAGE_PLAYER_PREF_KEY = "ClientMessage";
    private const string CLIENT_MESSAGE_TITLE = "Message from HQ";
    /// <summary>
    /// Set in LoginCallback only when the server message differs from the stored one; it is shown
    /// after the meta scene loads.
    /// </summary>
    private string clientMessage;
    /// <summary>
    /// The running five-second timeout, which is stopped if the push token arrives first.
    /// </summary>
    private Coroutine _pushWaitCoroutine;
    /// <summary>
    /// True only for "-t server"; Start checks it to skip the client login.
    /// </summary>
    private bool _isDedicatedServer;

    private void Awake()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        PromiseUtils.ListenToUnhandledPromiseExceptions();

        NotificationManager.Initialize();

        // Two flags are read, "-t <type>" and "-g <port>", each taking its value from the next
        // argument.
        string[] cmdArgs = Environment.GetCommandLineArgs();
        
        bool serverFlag = false;
        
        if (cmdArgs != null)
        {
            for (int iter = 0; iter < cmdArgs.Length; iter++)
            {
                // Any -t marks a server launch and loads the game scene, but only the value
                // "server", in any letter case, sets _isDedicatedServer. For "-t client" the game
                // scene loads, yet _isDedicatedServer stays false.
                if (cmdArgs[iter] == "-t")
                {
                    Debug.Log("Type Argument: " + cmdArgs[iter + 1]);
                    serverFlag = true;
                    _isDedicatedServer = string.Equals(cmdArgs[iter + 1], "server", StringComparison.OrdinalIgnoreCase);
                }

                if (cmdArgs[iter] == "-g")
                {
                    Debug.Log("Gamelift Enabled - Port: " + cmdArgs[iter + 1]);

                    // Turns on GameLiftEnabled in the shared configuration and sets the port;
                    // int.Parse throws if the value is not a whole number.
                    var configMana = new ConfigurationManager(ConfigurationSettings.Instance.Data);
                    if (configMana == null)
                    {
                        Debug.LogWarning("Config manager is null!");
                    }
                    else if (configMana.GetConfiguration<SharedConfiguration>() == null)
                    {
                        Debug.LogWarning("Shared Configuration is null!");
                    }
                    else
                    {
                        configMana.GetConfiguration<SharedConfiguration>().GameLiftEnabled = true;
                    }

                    WelrenexNetworkManager.GameliftPort = int.Parse(cmdArgs[iter + 1]);
                }
            }
        }
        
        if (serverFlag)
        {
            SceneManager.LoadScene((int)SceneIndexEnum.GameScene);
        }
        else
        {
            ClientStartup();
        }
    }

    private void ClientStartup()
    {
        // Clients load the SRDebugger scene additively, with isPersistent set.
        SceneUtil.TryLoadSceneAdditive(SceneIndexEnum.SRDebugger, isPersistent: true);
    }

    private void Start()
    {
        // A dedicated server never logs in as a player.
        if (_isDedicatedServer) return;

        // Loads preloader data before any login; in maintenance mode a popup is shown instead of
        // logging in.
        Assets.Scripts.Networking.Meta.Objects.PreloaderData.LoadData().Done(delegate (Assets.Scripts.Networking.Meta.Objects.PreloaderData data)
        {
            if (data.IsMaintaneceMode)
            {
                ShowMaintanenceMode();
                return;
            }

            Login();
        });
    }

    private static void ShowMaintanenceMode()
    {
        SceneUtil.TryLoadSceneAdditive(SceneIndexEnum.SRDebugger, isPersistent: false);

        // The popup has no buttons and every close option is off, so it stays up.
        BasicTextPopupRequest request = new BasicTextPopupRequest(
            "Game under maintenance",
            "We are currently updating the game, please try again later!",
            PopupButtonType.None,
            "Maintenance mode")
        {
            BackgroundClickCloses = false,
            BodyClickCloses = false,
            HasCloseButton = false,
        };

        PopupManager.instance.ShowPopup(request);
    }

    private void Login()
    {
        ClientAnalyticsManager.Init();
        
        // Without a device token yet, login waits for whichever comes first,
        // NotificationManager.OnInitialized or the five-second timeout. Both paths unsubscribe the
        // handler, so only one login is sent.
        if (NotificationManager.DeviceToken == null)
        {
            //listening to provide a timing target of 5 seconds
            NotificationManager.OnInitialized += OnNotificationManagerInitialized;
            //we need to make sure to clean this coroutine up if we authenticate with the backend first
            _pushWaitCoroutine = StartCoroutine(WaitForPushToken());
        }
        else
        {
            Debug.Log("Logging in with DeviceToken " + NotificationManager.DeviceToken);
            MetaServerWrapper.Login(NotificationManager.DeviceToken, LoginCallback);
        }
    }

    private IEnumerator WaitForPushToken()
    {
        yield return new WaitForSeconds(5f);
        Debug.Log("No Device token received in time. Logging in without a device token");
        NotificationManager.OnInitialized -= OnNotificationManagerInitialized;
        // Logs in with whatever DeviceToken holds now, which may still be null.
        MetaServerWrapper.Login(NotificationManager.DeviceToken, LoginCallback);
    }

    private void OnNotificationManagerInitialized(string pushToken)
    {
        Debug.Log("Device token received: " + pushToken);
        // Stopping the timeout keeps it from sending a second login.
        if (_pushWaitCoroutine != null)
        {
            StopCoroutine(_pushWaitCoroutine);
            _pushWaitCoroutine = null;
        }
        NotificationManager.OnInitialized -= OnNotificationManagerInitialized;
        MetaServerWrapper.Login(pushToken, LoginCallback);
    }

    private void LoginCallback(Response<LoginResponse> response)
    {
        // On HTTP failure, a Confirm popup appears whose callback calls Login again, restarting
        // the whole token wait and login.
        if (!response.IsOk)
        {
            SceneUtil.TryLoadSceneAdditive(SceneIndexEnum.SRDebugger, isPersistent: false);

            BasicTextPopupRequest request = new BasicTextPopupRequest(
                "Failed to connect",
                "Check your internet and press OK to try again",
                PopupButtonType.Confirm,
                "Preloader Login HTTP failure")
            {
                ConfirmClickedCallback = delegate { Login(); }
            };

            PopupManager.instance.ShowPopup(request);

            Debug.LogErrorFormat(
                "Received bad login HTTP response: {0} {1}",
                response.ServerResponse.ResponseStatus,
                response.ServerResponse.ErrorMessage);
            return;
        }

        // On a server-level failure, an invalid game version gets the new-version popup with no
        // retry; any other status gets a retry popup showing the status code.
        if (!response.ResponseData.IsOk)
        {
            SceneUtil.TryLoadSceneAdditive(SceneIndexEnum.SRDebugger, isPersistent: false);

            if (response.ResponseData.StatusCode == StatusCodeType.InvalidGameVersion)
            {
                PopupUtils.ShowNewGameVersionPopup();
            }
            else
            {
                BasicTextPopupRequest request = new BasicTextPopupRequest(
                    "Failed to connect (" + response.ResponseData.StatusCode + ")",
                    "Check your internet and press OK to try again",
                    PopupButtonType.Confirm,
                    "Failed to login: General error")
                {
                    ConfirmClickedCallback = delegate { Login(); }
                };

                PopupManager.instance.ShowPopup(request);
            }

            Debug.LogErrorFormat(
                "Received bad login server response: {0} {1}",
                response.ResponseData.StatusCode,
                response.ResponseData.Error);
            return;
        }

        // Tutorial setup runs only when the tutorial is enabled and either phase is unfinished. A
        // player whose game phase is FirstGame goes straight to the game scene once the
        // TutorialElements scene is ready, skipping the client message, the store and realtime
        // setup, and the meta scene below.
        if (StaticConfigurationManager.ClientConfiguration.TutorialEnabled)
        {
            if ((response.ResponseData.TutorialGamePhase != GameTutorialPhase.Completed)
                || (response.ResponseData.TutorialLobbyPhase != LobbyTutorialPhase.Completed))
            {
                TutorialFlowManager.InitializeTutorialPhases(
                    response.ResponseData.TutorialLobbyPhase,
                    response.ResponseData.TutorialGamePhase);

                TutorialFlowManager.SetTutorial(true, false);

                if (response.ResponseData.TutorialGamePhase == GameTutorialPhase.FirstGame)
                {
                    SceneUtil.WaitForScene(Scenes.TutorialElements).Done(() => Scenes.LoadGameSceneFromPreloaderScene());
                    return;
                }
            }
        }

        // Empty messages are ignored, and a message equal to the last confirmed one is not shown
        // again.
        if (!string.IsNullOrEmpty(response.ResponseData.ClientMessage))
        {
            var lastSeenClientMessage =
                PlayerPrefs.GetString(CLIENT_MESSAGE_PLAYER_PREF_KEY, string.Empty);
            if (response.ResponseData.ClientMessage != lastSeenClientMessage)
            {
                clientMessage = response.ResponseData.ClientMessage;
            }
        }

        // Store packages from the login response are passed to StoreManager.Init before the meta
        // scene starts loading.
        StoreManager.Init(StoreManager.GetStorePackageData(response.ResponseData));
        RealtimeMessageManager.ListenToChannel(response.ResponseData.PlayerId);

        PlayerMetaStateClientManager.InitializeAppsflyer();

        StartCoroutine(LoadScene((int)SceneIndexEnum.MetaScene));
    }

    private IEnumerator LoadScene(int sceneIndex)
    {
        // The current EventSystem is destroyed before the next scene is loaded additively.
        if (EventSystem.current != null
            && EventSystem.current.gameObject != null)
        {
            Destroy(EventSystem.current.gameObject);
        }

        yield return SceneManager.LoadSceneAsync(sceneIndex, LoadSceneMode.Additive);

        // After the load, the status text changes; one second later the canvas group alpha is
        // tweened linearly through FastTween.
        _statusText.text = "ENTERING GAME";
        yield return new WaitForSeconds(1.0f);
        yield return FastTween.Tween(
            1.0f,
            0.0f,
            1.0f,
            (f) => { _canvasGroup.alpha = f; },
            TweenEases.EaseType.linear);

        if (!string.IsNullOrEmpty(clientMessage))
        {
            BasicTextPopupRequest request = new BasicTextPopupRequest(
                CLIENT_MESSAGE_TITLE,
                clientMessage,
                PopupButtonType.Confirm,
                "Client Message")
            {
                ConfirmClickedCallback = delegate
                {
                    // The key is written only in the confirm callback, so if it never runs, the
                    // message shows again at the next login.
                    PlayerPrefs.SetString(CLIENT_MESSAGE_PLAYER_PREF_KEY, clientMessage);
                }
            };

            PopupManager.instance.ShowPopup(request);
        }

        // The preloader scene is unloaded only after the fade and the popup request.
        UnloadScene(sceneIndex);
    }

    private void UnloadScene(int sceneIndex)
    {
        // This always unloads PreloaderScene; the sceneIndex argument only picks which scene is
        // made active.
        SceneManager.UnloadSceneAsync((int)SceneIndexEnum.PreloaderScene);
        SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(sceneIndex));
    }
}
