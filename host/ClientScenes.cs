// The client's scenes as the engine's scene files held them: 0 the preloader, 6 the persistent debug scene with
// the popups, 3 the elements the lobby and the game share, 1 the lobby (meta screens) and 4 the store.
// Placement follows what the scripts look up and when: a singleton sits, active, in a scene loaded before its
// first use; a panel the code shows later starts inactive; a panel that hides itself starts active.
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Host.ClientUi;

namespace Host
{
    public static partial class HostScenes
    {
        static partial void RegisterClientScenes() => ClientScenes.Register();
    }

    internal static partial class ClientScenes
    {
        internal static void Register()
        {
            SceneManager.RegisterSceneLoader(Scenes.Preloader, "Preloader", BuildPreloaderScene);
            SceneManager.RegisterSceneLoader((int)SceneIndexEnum.SRDebugger, "SRDebugger", BuildDebugScene);
            SceneManager.RegisterSceneLoader(Scenes.SharedElements, "SharedElements", BuildSharedElementsScene);
            SceneManager.RegisterSceneLoader(Scenes.Lobby, "Lobby", BuildLobbyScene);
            SceneManager.RegisterSceneLoader(Scenes.Store, "Store", BuildStoreScene);
        }

        /// <summary>Scene 0: the boot (PreloaderFlow) with its status text on a fading canvas, and the event system.</summary>
        private static void BuildPreloaderScene()
        {
            new GameObject("EventSystem", typeof(EventSystem));
            GameObject canvas = Canvas("PreloaderCanvas");
            var group = canvas.AddComponent<CanvasGroup>();
            Image(canvas, "Splash");
            Text status = Label(canvas, "Status", "LOADING");
            var flow = new GameObject("PreloaderFlow").AddComponent<PreloaderFlow>();
            Set(flow, "_statusText", status);
            Set(flow, "_canvasGroup", group);
        }

        /// <summary>
        /// Scene 6, loaded by the preloader before login and kept for the whole run: the popups every screen shows,
        /// the debug panel, and the request for the shared elements (scene 3).
        /// </summary>
        private static void BuildDebugScene()
        {
            BuildPopups();
            BuildRequestBlocker();
            BuildDebugPanel();
            Set(new GameObject("SharedElementsLoader").AddComponent<LoadSceneAdditiveIfNotLoaded>(), "_sceneToLoad", Scenes.SharedElements);
        }

        private static void BuildPopups()
        {
            GameObject canvas = Canvas("PopupCanvas");
            canvas.GetComponent<Canvas>().sortingOrder = 100;
            var manager = canvas.AddComponent<PopupManager>();
            GameObject container = Node(canvas, "Popup");
            Button background = Button(container, "Background", null, manager.BackgroundClose);
            Set(manager, "_clickBlocker", background.GetComponent<Image>());
            GameObject window = Node(container, "Window", typeof(VerticalLayoutGroup));
            Button body = Button(window, "Body", null, manager.Close);
            Set(manager, "_titleText", AdaptedLabel(body.gameObject, "Title"));
            Set(manager, "_contentText", AdaptedLabel(body.gameObject, "Content"));

            // The popup kinds: the first that takes the request's type shows its own parts.
            Node(window, "BasicTextPopup", typeof(BasicTextPopup));
            Node(window, "ConnectionLostPopup", typeof(ConnectionLostPopup));
            GameObject levelUp = Node(window, "LevelupPopup");
            var levelUpPopup = levelUp.AddComponent<LevelupPopup>();
            Set(levelUpPopup, "_levelText", Label(levelUp, "Level"));
            Set(levelUpPopup, "_chestTypeImage", Image(levelUp, "ChestImage"));
            Set(levelUpPopup, "_chestTypeText", Label(levelUp, "ChestType"));
            Set(levelUpPopup, "_buttonSpacePlaceholder", Node(levelUp, "ButtonSpace"));
            GameObject beginUnlock = Node(window, "BeginChestUnlockPopup");
            Set(beginUnlock.AddComponent<BeginChestUnlockPopup>(), "_chestImage", Image(beginUnlock, "ChestImage"));
            GameObject withGems = Node(window, "OpenArmyChestWithGemsPopup");
            var withGemsPopup = withGems.AddComponent<OpenArmyChestWithGemsPopup>();
            Set(withGemsPopup, "_gemsText", Label(withGems, "Gems"));
            Set(withGemsPopup, "_chestImage", Image(withGems, "ChestImage"));
            Set(withGemsPopup, "_normalPriceTextColor", Color.white);
            Set(withGemsPopup, "_notEnoughGemsTextColor", Color.red);

            GameObject yesNo = Node(window, "YesNo");
            Button(yesNo, "Yes", "YES", manager.OnYesClicked);
            Button(yesNo, "No", "NO", manager.OnNoClicked);
            Set(manager, "_yesNoButtonContainer", yesNo);
            Set(manager, "_confirmButton", Pointable(Button(window, "Confirm", "OK", manager.ConfirmClicked), HandpointerPositionType.PopupConfirmButton).gameObject);
            Set(manager, "_closeButton", Button(window, "Close", "X", manager.Close).gameObject);
            Set(manager, "_backgroundBody", background);
            Set(manager, "_bodyButton", body);
            Set(manager, "_popupContainer", container);
        }

        /// <summary>Fades in a "loading" blocker while a meta request takes long.</summary>
        private static void BuildRequestBlocker()
        {
            GameObject canvas = Canvas("RequestBlocker");
            canvas.GetComponent<Canvas>().sortingOrder = 90;
            var blocker = canvas.AddComponent<RequestLoadingBlocker>();
            Set(blocker, "_blocker", Label(canvas, "Loading", "LOADING...").gameObject);
        }

        private static void BuildDebugPanel()
        {
            GameObject canvas = Canvas("DebugCanvas");
            GameObject panel = Node(canvas, "DebugPanel");
            var debugPanel = panel.AddComponent<DebugPanelUI>();
            Button(canvas, "DebugButton", "DEBUG", debugPanel.OpenDebugPanel);
            Button(panel, "CloseDebug", "X", debugPanel.CloseDebugPanel);
            Set(debugPanel, "_qaServerToggle", DebugToggle(panel, "QaServer", "QA SERVER", debugPanel.ToggleQaServer));
            Set(debugPanel, "_devServerToggle", DebugToggle(panel, "DevServer", "DEV SERVER", debugPanel.ToggleDevServer));
            Set(debugPanel, "_debugArmoryToggle", DebugToggle(panel, "DebugArmory", "DEBUG ARMORY", debugPanel.ToggleArmoryDebug));
            Set(debugPanel, "_connectLocalToggle", DebugToggle(panel, "ConnectLocal", "CONNECT LOCAL", debugPanel.ToggleConnectLocal));
            Set(debugPanel, "_monitorPerformanceToggle", DebugToggle(panel, "MonitorPerformance", "MONITOR PERFORMANCE", debugPanel.ToggleMonitorPerformance));
            Set(debugPanel, "_monsterOverrideToggle", DebugToggle(panel, "MonsterOverride", "MONSTER OVERRIDE", debugPanel.ToggleMonsterOverride));
            Set(debugPanel, "_tutorialToggle", DebugToggle(panel, "Tutorial", "TUTORIAL", debugPanel.ToggleTutorial));
        }

        private static Toggle DebugToggle(GameObject panel, string name, string label, UnityEngine.Events.UnityAction changed)
        {
            Toggle toggle = Toggle(panel, name, label);
            toggle.onValueChanged.AddListener(_ => changed());
            return toggle;
        }
    }
}
