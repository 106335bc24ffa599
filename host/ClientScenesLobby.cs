// Scene 1 (the lobby, the meta screens): loaded by the preloader after login, unloaded on the way to a match or
// back to the preloader. LobbyUiManager hides its own object (the lobby screen) when another meta screen opens,
// so every other screen is a root of its own. Scene 4 (the new store) is asked for here. The game's UI hub
// (GameUIManager) of the lobby hears the squad and matchmaking pushes; the game scene brings its own, which takes
// over once the lobby is unloaded.
using Assets.Scripts.Lobby;
using Assets.Scripts.Lobby.Chest_Buttons;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Store;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Lobby;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.UI.Social;
using Assets.Scripts.Utils;
using Cobra.Scripts.UI.Leaderboards;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.ClientUi;

namespace Host
{
    internal static partial class ClientScenes
    {
        private static void BuildLobbyScene()
        {
            // The four panels are built before the lobby because the Friends and Settings buttons
            // below take their Show methods as delegates, and the manager is handed the
            // chest-unlock and enter-name components at the end of this block.
            ChestUnlockUi chestUnlock = BuildChestUnlock();
            EnterNameCanvas enterName = BuildEnterName();
            SettingsPanelUI settings = BuildSettings();
            FriendsPanel friends = BuildFriends();

            // The Lobby root carries LobbyUiManager, while the lobby screen itself is the
            // LobbyCanvas child with LobbyUI; the manager receives LobbyUI, the enter-name canvas
            // and the chest-unlock screen through the three Set calls that close this block.
            GameObject lobby = Canvas("Lobby");
            var manager = lobby.AddComponent<LobbyUiManager>();
            GameObject lobbyCanvas = Node(lobby, "LobbyCanvas");
            var lobbyUi = lobbyCanvas.AddComponent<LobbyUI>();
            // The play button is created without a click delegate; it is only stored on LobbyUI
            // under _playButton, which leaves its handling to that component.
            Set(lobbyUi, "_playButton", Button(lobbyCanvas, "Play", "PLAY"));
            // The waiting canvas is made as a hidden child of LobbyCanvas, so it can only be seen
            // while LobbyCanvas itself is active.
            Set(lobbyUi, "_waitingCanvas", BuildWaitingCanvas(lobbyCanvas));
            Button(lobbyCanvas, "Friends", "FRIENDS", friends.Show);
            Button(lobbyCanvas, "Settings", "SETTINGS", settings.Show);
            // The army chest row and the daily chests also sit on LobbyCanvas, so they go out of
            // view together with the lobby screen.
            BuildArmyChestRow(lobbyCanvas);
            BuildDailyChests(lobbyCanvas);
            Set(manager, "_lobbyCanvas", lobbyUi);
            Set(manager, "_enterNameCanvas", enterName);
            Set(manager, "_chestUnlockUi", chestUnlock);

            // The tabs move between the lobby's screens, so they go with the lobby scene (a match has none).
            GameObject tabsCanvas = Canvas("TopBarTabs");
            // Sorting order 10 matches the shared top bar's canvas; the chest unlock (50), the
            // lobby GameUI (40) and the promotion (60) all draw above the tabs.
            tabsCanvas.GetComponent<Canvas>().sortingOrder = 10;
            GameObject tabs = Node(tabsCanvas, "Tabs");
            // Each lambda reads MetaTopBarUIManager.instance at click time, not while building, so
            // the top bar from the shared scene only has to exist by the first tap. Only the Lobby
            // and Armory tabs are registered with a HandpointerPositionType; the other tabs have
            // no position to point at.
            Pointable(Button(tabs, "Lobby", "LOBBY", () => MetaTopBarUIManager.instance.SetMetaScreenType(MetaScreenType.Lobby)), HandpointerPositionType.MetaLobbyButton);
            Pointable(Button(tabs, "Armory", "ARMORY", () => MetaTopBarUIManager.instance.SetMetaScreenType(MetaScreenType.Armory)), HandpointerPositionType.MetaArmoryButton);
            Button(tabs, "Monstery", "MONSTERS", () => MetaTopBarUIManager.instance.SetMetaScreenType(MetaScreenType.Monstery));
            Button(tabs, "Store", "STORE", () => MetaTopBarUIManager.instance.SetMetaScreenType(MetaScreenType.Store));
            // Store and Shop are two separate tabs: Store asks for MetaScreenType.Store, while
            // Shop asks for StoreScreen, the same type the top bar's plus buttons open.
            Button(tabs, "Shop", "SHOP", () => MetaTopBarUIManager.instance.SetMetaScreenType(MetaScreenType.StoreScreen));
            Button(tabs, "Leaderboards", "LEADERBOARDS", () => MetaTopBarUIManager.instance.SetMetaScreenType(MetaScreenType.LeaderBoard));

            BuildLeaderboards();
            BuildOldStore();
            BuildPromotionalPopup();
            BuildLobbyGameUi();
            // A bare root holding LoadSceneAdditiveIfNotLoaded, pointed at Scenes.Store through
            // its _sceneToLoad field; nothing else in this builder refers to the store scene.
            Set(new GameObject("StoreSceneLoader").AddComponent<LoadSceneAdditiveIfNotLoaded>(), "_sceneToLoad", Scenes.Store);
        }

        private static WaitingCanvas BuildWaitingCanvas(GameObject parent)
        {
            // Hidden passes back the node it is given, which is why it can wrap the Node call; the
            // waiting panel starts inactive.
            GameObject node = Hidden(Node(parent, "Waiting"));
            var waiting = node.AddComponent<WaitingCanvas>();
            Set(waiting, "_waitingText", AdaptedLabel(node, "WaitingText"));
            Set(waiting, "_countdownText", AdaptedLabel(node, "Countdown"));
            // The cancel button takes a delegate bound to this WaitingCanvas instance, which is
            // why the component is added before the button is made.
            Set(waiting, "_cancelSquadInviteButton", Button(node, "CancelInvite", "CANCEL", waiting.OnClickedCancelSquadInvite));
            return waiting;
        }

        /// <summary>The row builds its chest buttons from the prefab in its Awake.</summary>
        private static void BuildArmyChestRow(GameObject parent)
        {
            // The (Transform)null cast picks the overload that makes a parentless node, as every
            // prefab in both files does; the row is handed this node through Prefab and builds
            // from it, so the template itself is not placed under the lobby.
            GameObject prefab = Node((Transform)null, "ArmyChest", typeof(Image));
            var chest = prefab.AddComponent<ArmyChestButton>();
            Button button = prefab.AddComponent<Button>();
            // Wired by target and method name rather than by a delegate, the form every prefab
            // here uses, because the row works with copies of this node rather than with the node
            // itself.
            Wire(button, chest, nameof(chest.Clicked));
            Set(chest, "_chestButton", button);
            Set(chest, "_backgroundImage", prefab.GetComponent<Image>());
            Set(chest, "_chestAvailableColor", Color.white);
            Set(chest, "_chestUnavailableColor", Gray);
            // Fill comes only after all the explicit Set calls, here and in the other builders,
            // and hands back the component it is given.
            Fill(chest);
            var row = Node(parent, "ArmyChests").AddComponent<ArmyChestButtonRow>();
            Set(row, "_armyChestButtonPrefab", Prefab(chest));
            // Along with the prefab, the row is given a chest count of 4.
            Set(row, "_chestAmount", 4);
        }

        private static void BuildDailyChests(GameObject parent)
        {
            // The three daily chests share one DailyChest set-up and then differ only in the extra
            // fields each type takes.
            GameObject chests = Node(parent, "DailyChests");
            FreeChestButton free = DailyChest<FreeChestButton>(chests, "FreeChest");
            Set(free, "ChestInBack", Image(free.gameObject, "ChestInBack"));
            Set(free, "ChestInFront", Image(free.gameObject, "ChestInFront"));
            CrownChestButton crown = DailyChest<CrownChestButton>(chests, "CrownChest");
            GameObject bars = Node(crown.gameObject, "ProgressBars");
            Set(crown, "_progressBarContainer", bars);
            // Five bars named Bar1 to Bar5: the name uses i + 1, so index 0 is Bar1 and index 4 is
            // Bar5, and the array keeps that order for the crown chest.
            var progression = new Image[5];
            for (int i = 0; i < progression.Length; i++) progression[i] = Image(bars, "Bar" + (i + 1));
            Set(crown, "ProgressionBars", progression);
            MonsterChestButton monster = DailyChest<MonsterChestButton>(chests, "MonsterChest");
            // The lock image's GameObject, hidden, is what the monster chest receives as its lock
            // container, so the lock starts unseen.
            Set(monster, "_lockImageContainer", Hidden(Image(monster.gameObject, "Lock").gameObject));
        }

        /// <summary>
        /// T is only constrained to Component, so the click handler can't be named with nameof and
        /// is wired by the string "Clicked"; free, crown and monster chests all receive the same
        /// field names, captions and colours from this method.
        /// </summary>
        private static T DailyChest<T>(GameObject parent, string name) where T : Component
        {
            // The node carries its own Image and Outline, which become the chest's background and
            // outline below, and the Button added to it makes the whole chest face the click
            // target.
            GameObject node = Node(parent, name, typeof(Image), typeof(Outline));
            T chest = node.AddComponent<T>();
            Button button = node.AddComponent<Button>();
            Wire(button, chest, "Clicked");
            Set(chest, "_chestPendingText", "OPENS IN");
            Set(chest, "_chestAvailableText", "OPEN");
            Set(chest, "_chestNotAvailableText", "NOT AVAILABLE");
            Set(chest, "_outline", node.GetComponent<Outline>());
            Set(chest, "_backgroundImage", node.GetComponent<Image>());
            Set(chest, "_buttonText", Label(node, "Label"));
            Set(chest, "_timerPrefixText", Label(node, "TimerPrefix"));
            Set(chest, "_timerText", Label(node, "Timer"));
            Set(chest, "ChestImage", Image(node, "ChestImage"));
            Set(chest, "_chestAvailableColor", Color.white);
            Set(chest, "_chestUnavailableColor", Gray);
            return Fill(chest);
        }

        /// <summary>The chest opening screen: a full-screen tap steps through the cards, then the summary.</summary>
        private static ChestUnlockUi BuildChestUnlock()
        {
            GameObject root = Canvas("ChestUnlock");
            // Sorting order 50 puts the chest opening above the lobby GameUI (40) and the tabs
            // (10), but under the promotion popup (60).
            root.GetComponent<Canvas>().sortingOrder = 50;
            var unlock = root.AddComponent<ChestUnlockUi>();
            GameObject container = Node(root, "ChestUnlockContainer");
            Set(unlock, "_chestUnlockContainer", container);
            Set(unlock, "_uiContainer", Node(container, "UiContainer"));
            // The screen's animator sits on the container and the focus card has its own animator
            // on a child, so the two controllers below run side by side, each with its own states
            // and triggers.
            var uiAnimator = container.AddComponent<Animator>();
            uiAnimator.runtimeAnimatorController = ChestUnlockUiController();
            Set(unlock, "_uiAnimator", uiAnimator);
            var cardAnimator = Node(container, "FocusCard").AddComponent<Animator>();
            cardAnimator.runtimeAnimatorController = FocusCardController();
            Set(unlock, "_focusCardAnimator", cardAnimator);
            Set(unlock, "_chestAnimator", Node(container, "Chest").AddComponent<Animator>());
            // The full-screen continue button starts hidden and calls OnClick on this
            // ChestUnlockUi, so it is made only after that component exists.
            Set(unlock, "_fullscreenButton", Hidden(Button(container, "Continue", "TAP TO CONTINUE", unlock.OnClick).gameObject));
            GameObject chests = Node(container, "ChestVisuals");
            // One visual per ChestType value, in enum order, each a hidden image named after the
            // value plus "Chest"; the array is sized from one GetValues call and filled by counter
            // c from a second, and both calls walk the same values.
            var chestVisuals = new ChestUnlockUi.ChestTypeVisual[System.Enum.GetValues(typeof(Assets.Scripts.Networking.Meta.Types.ChestType)).Length];
            int c = 0;
            foreach (Assets.Scripts.Networking.Meta.Types.ChestType type in System.Enum.GetValues(typeof(Assets.Scripts.Networking.Meta.Types.ChestType)))
                chestVisuals[c++] = new ChestUnlockUi.ChestTypeVisual { ChestType = type, ChestVisual = Hidden(Image(chests, type + "Chest").gameObject) };
            Set(unlock, "_chestTypeVisuals", chestVisuals);
            Set(unlock, "_focusCardTypeBackgroundVisuals", CardVisuals(container));
            // The outer-frame renderer array is built into a local and the inner one inline; each
            // holds one SpriteRenderer on its own child of the container.
            var renderers = new Renderer[] { Node(container, "OuterFrame").AddComponent<SpriteRenderer>() };
            Set(unlock, "_cardOuterFrameRenderers", renderers);
            Set(unlock, "_cardInnerFrameRenderers", new Renderer[] { Node(container, "InnerFrame").AddComponent<SpriteRenderer>() });
            // Five materials each for the outer and inner frames, separate instances from separate
            // calls.
            Set(unlock, "_cardOuterFrameMaterials", Materials(5));
            Set(unlock, "_cardInnerFrameMaterials", Materials(5));
            GameObject summary = Node(container, "Summary");
            // Eight summary cards, Card1 to Card8, each hidden at start and each with a full set
            // of card-type visuals and its own frame renderers, so any card can show any card
            // type.
            var cards = new ChestUnlockCardView[8];
            for (int i = 0; i < cards.Length; i++)
            {
                GameObject card = Hidden(Node(summary, "Card" + (i + 1)));
                cards[i] = card.AddComponent<ChestUnlockCardView>();
                Set(cards[i], "_cardTypeBackgroundVisuals", CardVisuals(card));
                Set(cards[i], "_cardOuterFrameRenderers", new Renderer[] { Node(card, "OuterFrame").AddComponent<SpriteRenderer>() });
                Set(cards[i], "_cardInnerFrameRenderers", new Renderer[] { Node(card, "InnerFrame").AddComponent<SpriteRenderer>() });
                Fill(cards[i]);
            }
            Set(unlock, "_chestUnlockSummaryCards", cards);
            // Title colours per reward kind: items and army unit names white, coins yellow, gems
            // blue, monster unit names red; the quantity bars are green when upgradable and blue
            // otherwise, both over the shared gray.
            Set(unlock, "_itemTitleTextColor", Color.white);
            Set(unlock, "_coinTitleTextColor", Color.yellow);
            Set(unlock, "_gemTitleTextColor", Color.blue);
            Set(unlock, "_armyUnitNameTextColor", Color.white);
            Set(unlock, "_monsterUnitNameTextColor", Color.red);
            Set(unlock, "_upgradableItemQuantityBarColor", Color.green);
            Set(unlock, "_upgradableItemQuantityBarBackgroundColor", Gray);
            Set(unlock, "_nonUpgradableItemQuantityBarColor", Color.blue);
            Set(unlock, "_nonUpgradableItemQuantityBarBackgroundColor", Gray);
            // Unlike the other Fill calls, this one is also given the container.
            return Fill(unlock, container);
        }

        /// <summary>The chest screen's own animation: its "in" plays out, then the cards come; leaving "in" tells the screen.</summary>
        private static RuntimeAnimatorController ChestUnlockUiController()
        {
            // Transitions read as source, trigger, target and an optional delay: a null source
            // stands for any state and a null trigger for leaving after the delay, so In moves on
            // to Shown after 0.5 by itself and raises InExit as it leaves.
            var controller = new RuntimeAnimatorController { name = "ChestUnlockUi" };
            controller.AddState("Empty");
            controller.AddState("In", ExitEvent("InExit"));
            controller.AddState("Shown");
            controller.AddState("Out");
            controller.AddTransition(null, "In", "In");
            controller.AddTransition("In", null, "Shown", 0.5f);
            // CardIn and Opened both land in Shown from any state, and ForceEmpty and ForceClosed
            // both jump straight to Empty without passing through Out.
            controller.AddTransition(null, "CardIn", "Shown");
            controller.AddTransition(null, "Opened", "Shown");
            controller.AddTransition(null, "ForceEmpty", "Empty");
            controller.AddTransition(null, "Out", "Out");
            // Out returns to Empty after 0.5 by itself, the same delay as In.
            controller.AddTransition("Out", null, "Empty", 0.5f);
            controller.AddTransition(null, "ForceClosed", "Empty");
            return controller;
        }

        /// <summary>The focus card: each card opens (or is tapped open), then the summary comes in and goes out.</summary>
        private static RuntimeAnimatorController FocusCardController()
        {
            // Of the six states only Opening, SummaryIn and SummaryOut report their exit, each
            // under its own event name; Hidden, Opened and Summary are resting states that only a
            // trigger leaves.
            var controller = new RuntimeAnimatorController { name = "ChestUnlockFocusCard" };
            controller.AddState("Hidden");
            controller.AddState("Opening", ExitEvent("OpenExit"));
            controller.AddState("Opened");
            controller.AddState("SummaryIn", ExitEvent("SummaryInExit"));
            controller.AddState("Summary");
            controller.AddState("SummaryOut", ExitEvent("SummaryOutExit"));
            controller.AddTransition(null, "In", "Opening");
            // Opening settles into Opened after 0.5, and the Opened trigger reaches that state
            // without the wait. SummaryIn follows the same pattern with SummaryOpened, SummaryOut
            // ends in Hidden, and ForceClosed goes to Hidden from any state.
            controller.AddTransition("Opening", null, "Opened", 0.5f);
            controller.AddTransition(null, "Opened", "Opened");
            controller.AddTransition(null, "SummaryIn", "SummaryIn");
            controller.AddTransition("SummaryIn", null, "Summary", 0.5f);
            controller.AddTransition(null, "SummaryOpened", "Summary");
            controller.AddTransition(null, "SummaryOut", "SummaryOut");
            controller.AddTransition("SummaryOut", null, "Hidden", 0.5f);
            controller.AddTransition(null, "ForceClosed", "Hidden");
            return controller;
        }

        private static Assets.Scripts.AnimatorScripts.OnExitStateMachineBehaviour ExitEvent(string eventName)
        {
            // ScriptableObject.CreateInstance is the Unity way to create a ScriptableObject; a
            // plain new would not initialise it. Set returns the behaviour it filled, typed, so
            // the call can be returned directly.
            return Set(ScriptableObject.CreateInstance<Assets.Scripts.AnimatorScripts.OnExitStateMachineBehaviour>(), "_eventName", eventName);
        }

        private static ChestUnlockUi.CardTypeVisual[] CardVisuals(GameObject parent)
        {
            // Casting the result of GetValues to CardType[] works because GetValues returns an
            // array of the enum type itself.
            var types = (ChestUnlockUi.CardType[])System.Enum.GetValues(typeof(ChestUnlockUi.CardType));
            var visuals = new ChestUnlockUi.CardTypeVisual[types.Length];
            for (int i = 0; i < types.Length; i++)
                visuals[i] = new ChestUnlockUi.CardTypeVisual { CardType = types[i], CardVisual = Hidden(Image(parent, types[i] + "Card").gameObject) };
            return visuals;
        }

        /// <summary>
        /// Opaque mid gray (0.5 per channel, alpha 1), shared by every unavailable colour, bar
        /// background and offline friend colour in both files.
        /// </summary>
        private static readonly Color Gray = new Color(0.5f, 0.5f, 0.5f, 1f);

        private static Material[] Materials(int count)
        {
            var materials = new Material[count];
            // The true argument lets Activator use a non-public parameterless constructor as well
            // as a public one. Each pass makes a fresh Material, so a count of 5 gives five
            // distinct instances.
            for (int i = 0; i < count; i++) materials[i] = (Material)System.Activator.CreateInstance(typeof(Material), true);
            return materials;
        }

        /// <summary>Shown by the lobby (or a tutorial step) when the player has no name yet.</summary>
        private static EnterNameCanvas BuildEnterName()
        {
            // Starts hidden; the title, field and button are children, so they appear only when
            // the canvas is shown.
            GameObject canvas = Hidden(Canvas("EnterName"));
            var enterName = canvas.AddComponent<EnterNameCanvas>();
            Label(canvas, "Title", "ENTER YOUR NAME");
            Set(enterName, "_nameInputField", Input(canvas, "Name"));
            // Save reaches the EnterNameCanvas through a delegate; the text it works with sits in
            // the input field stored as _nameInputField.
            Button(canvas, "SaveName", "SAVE", enterName.OnClickedSaveName);
            return enterName;
        }

        private static SettingsPanelUI BuildSettings()
        {
            GameObject canvas = Hidden(Canvas("SettingsPanel"));
            var settings = canvas.AddComponent<SettingsPanelUI>();
            // The two toggles are wired by target and method name (ToggleMusic, ToggleSound),
            // while the five buttons below take delegates on the same SettingsPanelUI.
            Set(settings, "_musicToggleButton", Toggle(canvas, "Music", "MUSIC", settings, nameof(settings.ToggleMusic)));
            Set(settings, "_soundToggleButton", Toggle(canvas, "Sound", "SOUND", settings, nameof(settings.ToggleSound)));
            Button(canvas, "SignIn", "SIGN IN", settings.SocialConnectClicked);
            Button(canvas, "Support", "SUPPORT", settings.OnClickedSupport);
            Button(canvas, "TermsOfService", "TERMS OF SERVICE", settings.OnClickedTermsOfService);
            Button(canvas, "PrivacyPolicy", "PRIVACY POLICY", settings.OnClickedPrivacyPolicy);
            // The X calls CloseSettingsPanel on the panel, while the friends panel's close
            // deactivates its object directly.
            Button(canvas, "CloseSettings", "X", settings.CloseSettingsPanel);
            return settings;
        }

        /// <summary>Starts active: its Start hides it; Show opens it and asks for the friends.</summary>
        private static FriendsPanel BuildFriends()
        {
            // Not wrapped in Hidden, unlike the settings canvas: Unity only runs Start on an
            // active object, and the panel hides itself in that Start.
            GameObject canvas = Canvas("FriendsPanel");
            var panel = canvas.AddComponent<FriendsPanel>();
            // The list node is created with a ScrollRect, which FriendsDynamicScrollList receives
            // together with a Content child as the scrolled area.
            GameObject list = Node(canvas, "FriendList", typeof(ScrollRect));
            ((RectTransform)list.transform).sizeDelta = new Vector2(100, 800); // eight rows in view, as on a phone
            var scrollList = list.AddComponent<FriendsDynamicScrollList>();
            Set(scrollList, "_scrollRect", list.GetComponent<ScrollRect>());
            Set(scrollList, "_content", (RectTransform)Node(list, "Content").transform);
            Set(panel, "_friendList", scrollList);
            // Each friend row comes from this parentless prefab; the scrollbar sits on the canvas,
            // outside the list.
            Set(panel, "_rowPrefab", FriendRowPrefab());
            Set(panel, "_scrollbar", Node(canvas, "Scrollbar").AddComponent<Scrollbar>());
            // The empty-list message starts visible and the loading label hidden.
            Set(panel, "_noFriendsText", Label(canvas, "NoFriends", "NO FRIENDS YET").gameObject);
            Set(panel, "_loadingGameObject", Hidden(Label(canvas, "Loading", "LOADING...").gameObject));
            Set(panel, "_deleteFriendsButton", Button(canvas, "RemoveFriends", "REMOVE", panel.OnClickedTrash));
            Set(panel, "_deleteSprite", Sprite("Delete"));
            Set(panel, "_doneSprite", Sprite("Done"));
            Button(canvas, "InviteFriends", "INVITE", panel.OnInviteClicked);
            // Close deactivates the panel's GameObject through a lambda that captures panel; no
            // FriendsPanel method runs on close.
            Button(canvas, "CloseFriends", "X", () => panel.gameObject.SetActive(false));
            return panel;
        }

        private static FriendRowElement FriendRowPrefab()
        {
            // Parentless like every prefab here; the node's own Image becomes the row's
            // background.
            GameObject node = Node((Transform)null, "FriendRow", typeof(Image));
            var row = node.AddComponent<FriendRowElement>();
            Set(row, "_background", node.GetComponent<Image>());
            Set(row, "_name", AdaptedLabel(node, "Name"));
            GameObject rank = Node(node, "RankContainer");
            Set(row, "_rankContainer", rank);
            Set(row, "_rankText", AdaptedLabel(rank, "Rank"));
            Set(row, "_arenaImage", Image(rank, "Arena"));
            Set(row, "_arenaLevelText", AdaptedLabel(rank, "ArenaLevel"));
            // ArtTable builds a table for FriendArenaImageData, the same helper the shared scene
            // uses to fill SpriteManager's array fields.
            Set(row, "_arenaImageData", ArtTable(typeof(FriendArenaImageData)));
            Set(row, "_playerStatus", AdaptedLabel(node, "Status"));
            GameObject buttons = Node(node, "FriendButtons");
            Set(row, "_connectedFriendButtonsContainer", buttons);
            // Row buttons take the row and a method name instead of a delegate, so each link names
            // a method on the row rather than holding a closure over this one object.
            Set(row, "_joinGameButton", Button(buttons, "Join", "JOIN", row, nameof(row.JoinGame)));
            Set(row, "_inviteSquadButton", Button(buttons, "Invite", "INVITE", row, nameof(row.SendSquadInvite)));
            Set(row, "_deleteFriendButton", Button(node, "Remove", "REMOVE", row, nameof(row.OnClickRemove)));
            // Accept, reject and block are only placed in the request container and are not stored
            // on the row.
            GameObject request = Node(node, "FriendRequest");
            Set(row, "_friendRequestContainer", request);
            Button(request, "Accept", "ACCEPT", row, nameof(row.AcceptFriendRequest));
            Button(request, "Reject", "REJECT", row, nameof(row.RejectFriendRequest));
            Button(request, "Block", "BLOCK", row, nameof(row.BlockFriendRequest));
            Set(row, "_friendRequestBackground", Color.yellow);
            Set(row, "_onlineFriend", Color.green);
            Set(row, "_offlineFriend", Gray);
            Set(row, "_deleteFriend", Color.red);
            return Prefab(row);
        }

        /// <summary>Both leaderboards start active: each hides itself in Start and opens on the LeaderBoard screen.</summary>
        private static void BuildLeaderboards()
        {
            // Two separate canvases: GlobalLeaderboards only writes into one plain Text, while
            // LeaderboardsScreenView builds its rows from a TextMeshPro prefab under the Rows
            // node.
            GameObject plain = Canvas("GlobalLeaderboards");
            Text table = Label(plain, "Table");
            Set(plain.AddComponent<GlobalLeaderboards>(), "_leaderboardTemporaryText", table);

            GameObject canvas = Canvas("Leaderboards");
            var view = canvas.AddComponent<LeaderboardsScreenView>();
            // The global tab is made without a click delegate; it is only stored on the view.
            Set(view, "_globalTabButton", Button(canvas, "GlobalTab", "GLOBAL"));
            Set(view, "_loader", Hidden(Label(canvas, "Loader", "LOADING...").gameObject));
            Set(view, "_completeTutorialText", Hidden(Label(canvas, "CompleteTutorial", "COMPLETE THE TUTORIAL TO SEE THE LEADERBOARDS").gameObject));
            Set(view, "_tableContent", Node(canvas, "Rows").transform);
            // A null parent makes this label a parentless template, like the other prefabs.
            TextMeshProUGUI rowPrefab = TmpLabel(null, "Row");
            Set(view, "_rowPrefab", Prefab(rowPrefab));
        }

        /// <summary>The first store (opened by the Store screen): a button per package of the login's stores.</summary>
        private static void BuildOldStore()
        {
            GameObject canvas = Canvas("Store");
            var store = canvas.AddComponent<StoreUiManager>();
            // The packages live inside a hidden container, so the canvas itself stays active while
            // nothing shows until StoreUiManager shows that container.
            GameObject container = Hidden(Node(canvas, "StoreContainer"));
            Set(store, "_container", container);
            // Four content holders, one per kind of package; the three prefabs below are the
            // buttons placed into them.
            Set(store, "_iapPurchaseButtonsContentHolder", Node(container, "GemPackages").transform);
            Set(store, "_coinsPurchaseButtonsContentHolder", Node(container, "CoinPackages").transform);
            Set(store, "_chestsPurchaseButtonsContentHolder", Node(container, "ChestPackages").transform);
            Set(store, "_specialOfferPurchaseButtonsContentHolder", Node(container, "SpecialOffers").transform);
            // Three button types come from one generic builder: each gets a Button wired to
            // OnClicked plus a title label and a price label.
            Set(store, "_internalStoreButtonPrefab", StoreButtonPrefab<InternalStoreButton>("StorePackage"));
            Set(store, "_specialOfferStoreButtonPrefab", StoreButtonPrefab<SpecialOfferStoreButton>("SpecialOffer"));
            Set(store, "_iapStoreButtonPrefab", StoreButtonPrefab<IAPStoreButton>("GemPackage"));
            Text timer = Label(container, "SpecialOfferTimer");
            // The timer component goes on the label's own GameObject and is given that same label
            // as _text.
            var offerTimer = timer.gameObject.AddComponent<SpecialOfferTimer>();
            Set(offerTimer, "_text", timer);
            Set(store, "_specialOfferTimer", offerTimer);
        }

        private static T StoreButtonPrefab<T>(string name) where T : Component
        {
            // As in DailyChest, T is only a Component, so OnClicked is wired by its string name.
            GameObject node = Node((Transform)null, name, typeof(Image));
            T button = node.AddComponent<T>();
            Wire(node.AddComponent<Button>(), button, "OnClicked");
            Set(button, "_titleText", Label(node, "Title"));
            Set(button, "_priceText", Label(node, "Price"));
            return Prefab(button);
        }

        /// <summary>Starts active (its first Awake tells the promotions it is ready, then hides it); shown by a promotion.</summary>
        private static void BuildPromotionalPopup()
        {
            GameObject canvas = Canvas("Promotion");
            // 60 is the highest sorting order set in these files, so the promotion draws over the
            // chest opening (50), the GameUI (40) and both top bars (10).
            canvas.GetComponent<Canvas>().sortingOrder = 60;
            var promotion = canvas.AddComponent<PromotionalPopupManager>();
            // The content's CanvasGroup is handed over as _contentCanvasGroup, so the popup can
            // act on the image and both buttons through one component.
            GameObject content = Node(canvas, "PromotionContent", typeof(CanvasGroup));
            Set(promotion, "_contentCanvasGroup", content.GetComponent<CanvasGroup>());
            Set(promotion, "_backgroundImage", Image(content, "PromotionImage"));
            // The confirm button is made without a caption; its text is a TextMeshPro label added
            // under it and stored as _buttonText, for the promotion to fill.
            Button confirm = Button(content, "PromotionButton", null, promotion.ConfirmClicked);
            Set(promotion, "_buttonImage", confirm.GetComponent<Image>());
            Set(promotion, "_buttonText", TmpLabel(confirm.gameObject, "Label"));
            Button close = Button(content, "ClosePromotion", "X", promotion.CloseClicked);
            // Only the close button's image is stored; its handler is CloseClicked on the same
            // popup.
            Set(promotion, "_closeButtonImage", close.GetComponent<Image>());
        }

        /// <summary>
        /// The lobby's GameUIManager: the squad invite popup, the joining screen and the version; its pushes move the
        /// player to the game (a match found, a squad joined). The match's screens come with the game scene.
        /// </summary>
        private static void BuildLobbyGameUi()
        {
            GameObject canvas = Canvas("GameUI");
            // 40 places the lobby's GameUI above the tab bar but under the chest opening and the
            // promotion.
            canvas.GetComponent<Canvas>().sortingOrder = 40;
            var gameUi = canvas.AddComponent<GameUIManager>();

            // The name-selection, loading and invite screens start hidden; only the version label
            // is visible from the start.
            GameObject network = Hidden(Node(canvas, "NameSelection"));
            var networkUi = network.AddComponent<NetworkUI>();
            Set(networkUi, "_nameField", Input(network, "NameField"));
            Set(gameUi, "_nameSelectionScreen", networkUi);

            GameObject loading = Hidden(Node(canvas, "Loading"));
            var loadingUi = loading.AddComponent<LoadingUI>();
            Set(loadingUi, "_message", Label(loading, "Message", "LOADING"));
            Set(gameUi, "_loadingScreen", loadingUi);
            Set(gameUi, "_versionText", Label(canvas, "Version"));

            GameObject invite = Hidden(Node(canvas, "SquadInvite"));
            var invitePopup = invite.AddComponent<InGameSquadInvitePopup>();
            Set(invitePopup, "_popup", (RectTransform)invite.transform);
            Set(invitePopup, "_inviteText", AdaptedLabel(invite, "InviteText"));
            Set(invitePopup, "_timeFillImage", Image(invite, "TimeFill"));
            // The array holds accept then reject; each lambda captures invitePopup, made just
            // above, and passes true or false to the one response method.
            Set(invitePopup, "_buttons", new[]
            {
                Button(invite, "AcceptInvite", "ACCEPT", () => invitePopup.RespondToSquadInvite(true)),
                Button(invite, "RejectInvite", "REJECT", () => invitePopup.RespondToSquadInvite(false)),
            });
            Set(gameUi, "_inGameSquadInvitePopup", invitePopup);
        }
    }
}
