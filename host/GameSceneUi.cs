// Scene 2's camera and the match's UI: GameUIManager's screens (name selection, waiting, loading, death/respawn),
// the controls (joysticks, ability buttons, mount button), unit selection, round-end results, the HUD (mini map,
// round timer, announcements), the squad invite popup and the debug panel; buttons call their scripts' click
// methods. Art is blank: images without sprites.
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AnimatorScripts;
using Assets.Scripts.Managers;
using Assets.Scripts.UI;
using Assets.Scripts.UI.MiniMap;
using Assets.Scripts.UI.RoundEnd;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    internal static partial class GameScene
    {
        /// <summary>
        /// Creates a UI object with a RectTransform under parent, then adds each requested
        /// component in the order given. Called with no types, it yields a bare container, which is
        /// what the camera pivots and page nodes use.
        /// </summary>
        private static GameObject Ui(GameObject parent, string name, params System.Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // Passing false keeps the new object's local position, rotation and scale instead of
            // adjusting them to hold its world position under the new parent.
            go.transform.SetParent(parent.transform, false);
            foreach (System.Type component in components)
            {
                go.AddComponent(component);
            }
            return go;
        }

        /// <summary>
        /// Builds an object with one component and returns that component; for example,
        /// Ui&lt;Image&gt;(container, "Filler") gives the Image on a new Filler child.
        /// </summary>
        private static T Ui<T>(GameObject parent, string name) where T : Component => Ui(parent, name, typeof(T)).GetComponent<T>();

        /// <summary>
        /// The text defaults to empty, so labels that are filled at run time start blank.
        /// </summary>
        private static Text Label(GameObject parent, string name, string text = "")
        {
            var label = Ui<Text>(parent, name);
            label.text = text;
            return label;
        }

        /// <summary>
        /// The button's label reads its object name, so the KillMonsters button shows the text
        /// KillMonsters. The click listener is added at run time rather than persisted.
        /// </summary>
        private static Button Button(GameObject parent, string name, UnityAction onClick)
        {
            var button = Ui<Button>(parent, name);
            Label(button.gameObject, "Text", name);
            button.onClick.AddListener(onClick);
            return button;
        }

        private static void BuildCamera()
        {
            // The camera rig nests four pivots under the manager (position, rotation, distance,
            // then shake), so each transform carries the ones below it, with the main camera and
            // audio listener at the bottom.
            GameObject camera = Object("CameraManager", typeof(CameraManager), typeof(ManualTimeScaleController));
            GameObject position = Ui(camera, "PositionPivot");
            GameObject rotation = Ui(position, "RotationPivot");
            GameObject distance = Ui(rotation, "DistancePivot");
            // Only the shake pivot carries an Animator, and its controller comes from
            // TutorialController.BuildCameraCinematics.
            GameObject shake = Ui(distance, "ShakePivot", typeof(Animator));
            shake.GetComponent<Animator>().runtimeAnimatorController = TutorialController.BuildCameraCinematics();
            Ui(shake, "MainCamera", typeof(Camera), typeof(AudioListener));
            var manager = camera.GetComponent<CameraManager>();
            Set(manager, "_positionPivot", position.transform);
            Set(manager, "_rotationPivot", rotation.transform);
            Set(manager, "_distancePivot", distance.transform);
            Set(manager, "_shakePivot", shake.transform);
            Set(manager, "_manualTimeScaleController", camera.GetComponent<ManualTimeScaleController>());
            // There is one CameraData per UnitType value, so a new unit type gets a camera entry
            // here without further changes.
            var datas = new List<CameraData>();
            foreach (UnitType type in System.Enum.GetValues(typeof(UnitType)))
            {
                var data = new CameraData();
                Set(data, "_unitType", type);
                Set(data, "_cameraFollowSpeed", 5f);
                // Monster types get a maximum camera distance of 30 and all other types 22; every
                // other value is the same for every type.
                Set(data, "_maximumCameraDistance", type.IsUnitTypeMonster() ? 30f : 22f);
                Set(data, "_monstersInRangeCameraDistance", 26f);
                Set(data, "_maxForwardOffset", 3f);
                Set(data, "_maximumMonsterLookupRange", 20f);
                Set(data, "_empiricMaxSpeed", 10f);
                datas.Add(data);
            }
            Set(manager, "_unitDatas", datas);
        }

        /// <summary>
        /// The match's UI: GameUIManager (the lobby's own goes with the lobby) on the HUD canvas, which the game's
        /// states turn off while players are awaited and units selected; the full-screen states on a canvas of their own.
        /// </summary>
        private static void BuildUi()
        {
            // The round end screen first: the HUD's announcements look it up when they wake.
            GameObject screens = Object("GameScreens", typeof(RectTransform), typeof(Canvas));
            // Both full-screen builders put their screens on GameScreens before GameUI exists, and
            // GameUIManager itself lives on the HUD canvas created next.
            BuildRoundEnd(screens);
            BuildUnitSelection(screens);
            GameObject canvas = Object("GameUI", typeof(RectTransform), typeof(Canvas), typeof(GameUIManager));
            var ui = canvas.GetComponent<GameUIManager>();

            // The name selection, waiting, loading and respawn screens are built on GameScreens,
            // and each is set inactive right after it is built, so none of them shows until it is
            // turned on.
            GameObject nameScreen = Ui(screens, "NameSelection", typeof(NetworkUI));
            Set(nameScreen.GetComponent<NetworkUI>(), "_nameField", Ui<InputField>(nameScreen, "NameField"));
            nameScreen.SetActive(false);
            GameObject waiting = Ui(screens, "WaitingForPlayers");
            Label(waiting, "Text", "WAITING FOR PLAYERS");
            waiting.SetActive(false);
            GameObject loading = Ui(screens, "Loading", typeof(LoadingUI));
            Set(loading.GetComponent<LoadingUI>(), "_message", Label(loading, "Message"));
            loading.SetActive(false);
            GameObject death = Ui(screens, "Respawn", typeof(RespawnUI));
            // The respawn timer's object carries a Text next to its TimerText.
            Set(death.GetComponent<RespawnUI>(), "_timer", Ui(death, "RespawnTimer", typeof(Text), typeof(TimerText)).GetComponent<TimerText>());
            // The change-unit button's label reads ChangeUnit, its object name, and its click goes
            // to the respawn screen's ChangeUnitClicked.
            Button(death, "ChangeUnit", death.GetComponent<RespawnUI>().ChangeUnitClicked);
            death.SetActive(false);

            // GameUIManager gets each screen's script where it has one (NetworkUI, LoadingUI,
            // RespawnUI), but gets the waiting screen as a bare GameObject.
            Set(ui, "_nameSelectionScreen", nameScreen.GetComponent<NetworkUI>());
            Set(ui, "_waitingForPlayersScreen", waiting);
            Set(ui, "_loadingScreen", loading.GetComponent<LoadingUI>());
            Set(ui, "_deathScreen", death.GetComponent<RespawnUI>());
            Set(ui, "_unitCanvasContainer", Ui(canvas, "UnitCanvases").transform);
            Set(ui, "_versionText", Label(canvas, "Version"));
            // BuildControls returns the controls' own Canvas, which serves as the joystick canvas,
            // and BuildHud returns the mini map.
            Set(ui, "_joystickCanvas", BuildControls(canvas));
            Set(ui, "_miniMapUi", BuildHud(canvas));
            // The suicide button is assembled by hand rather than with Button, so that its Button
            // and the SuicideButton it calls sit on one object; its label reads RESPAWN.
            GameObject suicide = Ui(canvas, "Suicide", typeof(SuicideButton));
            suicide.AddComponent<Button>().onClick.AddListener(suicide.GetComponent<SuicideButton>().Clicked);
            Label(suicide, "Text", "RESPAWN");
            Set(ui, "_suicideButton", suicide.GetComponent<SuicideButton>());
            // Button returns the Button itself, and that is the value handed to the manager's
            // return-to-lobby field.
            Set(ui, "_returnToLobbyButton", Button(canvas, "ReturnToLobby", ui.ReturnToLobby));
            Set(ui, "_inGameAnnouncement", BuildAnnouncement(canvas));
            // The notice that the defense point fell, shown to the army through the intermission.
            GameObject destroyed = Ui(canvas, "DefensePointDestroyed", typeof(UnityEngine.Networking.NetworkIdentity), typeof(DefensePointDestroyedUI));
            // The notice's text starts disabled, and DefensePointDestroyedUI gets that Text; the
            // object itself stays active and carries a NetworkIdentity.
            Text destroyedText = Label(destroyed, "Text", "DEFENSE POINT DESTROYED");
            destroyedText.enabled = false;
            Set(destroyed.GetComponent<DefensePointDestroyedUI>(), "_defensePointDestroyedText", destroyedText);
            // The squad invite popup is built on GameScreens, not on the HUD canvas, even though
            // the HUD's manager holds it.
            Set(ui, "_inGameSquadInvitePopup", BuildSquadInvite(screens));
            // The debug panel is built last, on the HUD canvas.
            BuildDebugPanel(canvas);
        }

        /// <summary>The mobile controls: movement and attack joysticks, three ability buttons and the mount button.</summary>
        private static Canvas BuildControls(GameObject canvas)
        {
            // Controls is a Canvas of its own, with MobileControls as a nested Canvas inside it;
            // FireControls groups the attack joystick and the three ability buttons.
            GameObject controls = Ui(canvas, "Controls", typeof(Canvas), typeof(ControlManager));
            GameObject mobile = Ui(controls, "MobileControls", typeof(Canvas));
            GameObject fire = Ui(mobile, "FireControls");
            var manager = controls.GetComponent<ControlManager>();
            Set(manager, "_mobileControls", mobile);
            Set(manager, "_fireControls", fire);
            // ClientUi.Pointable is given the movement joystick together with the Joystick hand
            // pointer position, and what it returns goes to the movement field; the attack
            // joystick gets no such position.
            Set(manager, "_movementJoystick", ClientUi.Pointable(Ui<UltimateJoystick>(mobile, "MovementJoystick"), Assets.Scripts.Tutorial.Popups.HandpointerPositionType.Joystick));
            Set(manager, "_attackJoystick", Ui<UltimateJoystick>(fire, "AttackJoystick"));
            var buttons = new AbilityCooldownButton[3];
            // Three buttons are built, named Ability1 to Ability3 from i + 1.
            for (var i = 0; i < buttons.Length; i++)
            {
                GameObject button = Ui(fire, "Ability" + (i + 1), typeof(AbilityCooldownButton));
                GameObject container = Ui(button, "Container");
                GameObject number = Ui(container, "AbilityNumber");
                // The hand pointer position is MainAbilityButton plus i, so the second and third
                // buttons take the two enum values that follow MainAbilityButton, and those values
                // must stay in that order.
                var ability = ClientUi.Pointable(button.GetComponent<AbilityCooldownButton>(), Assets.Scripts.Tutorial.Popups.HandpointerPositionType.MainAbilityButton + i);
                Set(ability, "_container", container);
                Set(ability, "_abilityImage", Ui<Image>(container, "AbilityImage"));
                Set(ability, "_fillerImage", Ui<Image>(container, "Filler"));
                Set(ability, "_emptyImage", Ui<Image>(container, "Empty"));
                Set(ability, "_buttonClickMask", Ui<Image>(container, "ClickMask"));
                Set(ability, "_cooldownTimerText", Label(container, "Cooldown"));
                Set(ability, "_abilityNumberContainer", number);
                Set(ability, "_abilityNumberCurrent", Label(number, "Current"));
                Set(ability, "_abilityNumberMax", Label(number, "Max"));
                // There are no fade images, passed as an empty array rather than null, and the
                // fill range tops out at 1.
                Set(ability, "_fadeInOutImages", new Image[0]);
                Set(ability, "_fillRangeMax", 1f);
                // Held down while pressed, as the scene's event trigger called it, on the part the button hides.
                var pointer = container.AddComponent<PointerEvents>();
                // Pressing calls Clicked and releasing calls Released; nameof keeps both method
                // names in step if either method is renamed.
                pointer.Down = new PersistentCall(ability, nameof(AbilityCooldownButton.Clicked));
                pointer.Up = new PersistentCall(ability, nameof(AbilityCooldownButton.Released));
                buttons[i] = ability;
            }
            // The array keeps the loop's order, so index 0 is Ability1.
            Set(manager, "_abilityButtons", buttons);

            GameObject mount = Ui(controls, "Mount", typeof(MountableUnitButton));
            // The Image and Button sit on a child, MountButton, which starts inactive while the
            // MountableUnitButton's own object stays active.
            GameObject mountButton = Ui(mount, "MountButton", typeof(Image), typeof(Button));
            Set(mount.GetComponent<MountableUnitButton>(), "_buttonGameobject", mountButton);
            Set(mount.GetComponent<MountableUnitButton>(), "_buttonImage", mountButton.GetComponent<Image>());
            // The enter and exit sprites are blank and can be told apart only by their names.
            Set(mount.GetComponent<MountableUnitButton>(), "_enterSprite", Blank("Enter"));
            Set(mount.GetComponent<MountableUnitButton>(), "_exitSprite", Blank("Exit"));
            // The click is wired to the parent's MountableUnitButton.Clicked, not to a component
            // on the button's own object.
            mountButton.GetComponent<Button>().onClick.AddListener(mount.GetComponent<MountableUnitButton>().Clicked);
            mountButton.SetActive(false);
            return controls.GetComponent<Canvas>();
        }

        private static Sprite Blank(string name)
        {
            // This is a sprite with no texture, named so that each piece of blank art can be told
            // apart.
            var sprite = new Sprite();
            sprite.name = name;
            return sprite;
        }

        /// <summary>The HUD: mini map, round timer and the round's victory and defeat announcements.</summary>
        private static MiniMapUi BuildHud(GameObject canvas)
        {
            GameObject hud = Ui(canvas, "HUD");
            GameObject miniMap = Ui(hud, "MiniMap", typeof(CanvasGroup), typeof(MiniMapUi));
            // The mini map's script gets the CanvasGroup that sits on its own object.
            Set(miniMap.GetComponent<MiniMapUi>(), "_canvasGroup", miniMap.GetComponent<CanvasGroup>());
            Set(miniMap.GetComponent<MiniMapUi>(), "_unitIndicatorsContainer", Ui(miniMap, "Indicators").GetComponent<RectTransform>());
            Set(miniMap.GetComponent<MiniMapUi>(), "_segmentMapImage", Ui<Image>(miniMap, "SegmentMap"));
            // The round timer is created with no fields set.
            Ui(hud, "RoundTimer", typeof(RoundTimer));
            // Arrows at the screen's edge toward the monsters and the defense point.
            GameObject indicator = GamePrefabs.Prefab("UI/OutOfScreenIndicator", typeof(RectTransform), typeof(OutOfScreenIndicator));
            // The indicator's parts are children of the prefab object, so every copy made from it
            // carries them.
            Set(indicator.GetComponent<OutOfScreenIndicator>(), "_arrowTransform", Ui(indicator, "Arrow").transform);
            Set(indicator.GetComponent<OutOfScreenIndicator>(), "_monsterArrow", Ui(indicator, "MonsterArrow"));
            Set(indicator.GetComponent<OutOfScreenIndicator>(), "_defensePointArrow", Ui(indicator, "DefensePointArrow"));
            Set(indicator.GetComponent<OutOfScreenIndicator>(), "_defensePointIcon", Ui<Image>(indicator, "DefensePointIcon").gameObject);
            // Each UnitType for which IsUnitTypeMonster holds gets one entry, whose image child is
            // named after the type plus Icon. The set of entries follows the enum, just as the
            // camera data does.
            Set(indicator.GetComponent<OutOfScreenIndicator>(), "_monsterIcons", System.Enum.GetValues(typeof(UnitType)).Cast<UnitType>().Where(type => type.IsUnitTypeMonster())
                .Select(type => new OutOfScreenIndicator.MonsterTypeImage { MonsterType = type, MonsterImage = Ui<Image>(indicator, type + "Icon").gameObject }).ToArray());
            // Ui<OutOfScreenIndicatorManager> returns the manager, and the manager gets the
            // prefab's OutOfScreenIndicator component rather than its object.
            Set(Ui<OutOfScreenIndicatorManager>(hud, "OutOfScreenIndicators"), "_outOfScreenIndicatorPrefab", indicator.GetComponent<OutOfScreenIndicator>());
            GameObject profiles = Ui(hud, "Profiles", typeof(ProfileUIManager));
            Set(profiles.GetComponent<ProfileUIManager>(), "_localPlayerProfile", Profile(profiles, "LocalPlayerProfile"));
            Set(profiles.GetComponent<ProfileUIManager>(), "_squadMateProfile", Profile(profiles, "SquadMateProfile"));
            // The squad mate's profile is found again by the name given to Profile and then
            // hidden; the two names have to match or Find returns null.
            profiles.transform.Find("SquadMateProfile").gameObject.SetActive(false);
            Set(profiles.GetComponent<ProfileUIManager>(), "_buttons", Ui(profiles, "Buttons").GetComponent<RectTransform>());
            // The victory and defeat visuals are empty containers under Announcements.
            GameObject announcements = Ui(hud, "Announcements", typeof(AnnouncementsUi));
            Set(announcements.GetComponent<AnnouncementsUi>(), "_victoryVisualsContainer", Ui(announcements, "Victory"));
            Set(announcements.GetComponent<AnnouncementsUi>(), "_defeatVisualsContainer", Ui(announcements, "Defeat"));
            return miniMap.GetComponent<MiniMapUi>();
        }

        /// <summary>A player's portrait with the in-round rank among the army ("rank" of "total").</summary>
        private static ProfileUI Profile(GameObject parent, string name)
        {
            // The rank and the total go in two labels, Rank and Of, under one InRoundScore
            // container that is handed to the profile as a whole.
            var profile = Ui<ProfileUI>(parent, name);
            Set(profile, "_portraitSprite", Ui<Image>(profile.gameObject, "Portrait"));
            Set(profile, "_backgroundImage", Ui<Image>(profile.gameObject, "Background"));
            Set(profile, "_edgeImage", Ui<Image>(profile.gameObject, "Edge"));
            GameObject score = Ui(profile.gameObject, "InRoundScore");
            Set(profile, "_inRoundScoreContainer", score);
            Set(profile, "_playerRelativeRankText", Label(score, "Rank"));
            Set(profile, "_totalArmyUnitsText", Label(score, "Of"));
            return profile;
        }

        private static InGameAnnouncement BuildAnnouncement(GameObject canvas)
        {
            // The announcement carries a NetworkIdentity and a CanvasGroup next to its script, and
            // the script is given that CanvasGroup.
            GameObject announcement = Ui(canvas, "InGameAnnouncement", typeof(UnityEngine.Networking.NetworkIdentity), typeof(CanvasGroup), typeof(InGameAnnouncement));
            var script = announcement.GetComponent<InGameAnnouncement>();
            Set(script, "_canvasGroup", announcement.GetComponent<CanvasGroup>());
            Set(script, "_backgroundImage", Ui<Image>(announcement, "Background"));
            Set(script, "_announcementText", Label(announcement, "Announcement"));
            return script;
        }

        private static InGameSquadInvitePopup BuildSquadInvite(GameObject canvas)
        {
            // When called from BuildUi, the parameter is GameScreens, so the popup sits on the
            // full-screen canvas.
            GameObject popup = Ui(canvas, "SquadInvite", typeof(InGameSquadInvitePopup));
            var script = popup.GetComponent<InGameSquadInvitePopup>();
            GameObject window = Ui(popup, "Popup");
            // The invite text is handed over as a TextAdapter added to the label's object, not as
            // the Text itself.
            Set(script, "_inviteText", Label(window, "InviteText").gameObject.AddComponent<TextAdapter>());
            Set(script, "_timeFillImage", Ui<Image>(window, "TimeFill"));
            Set(script, "_popup", window.GetComponent<RectTransform>());
            // Accept answers true and reject answers false; both lambdas call the same script
            // instance captured above.
            Set(script, "_buttons", new[]
            {
                Button(window, "AcceptInvite", () => script.RespondToSquadInvite(true)),
                Button(window, "RejectInvite", () => script.RespondToSquadInvite(false))
            });
            // The whole popup starts inactive.
            popup.SetActive(false);
            return script;
        }

        private static void BuildUnitSelection(GameObject canvas)
        {
            GameObject selection = Ui(canvas, "UnitSelection", typeof(UnitSelectionUIController));
            var script = selection.GetComponent<UnitSelectionUIController>();
            GameObject container = Ui(selection, "Container");
            Set(script, "_container", container);
            Set(script, "_unitGridLayoutGroup", Ui<GridLayoutGroup>(container, "Units"));
            // The select button's click goes to SelectedButtonClicked, and the button itself is
            // not handed to the script.
            Button(container, "SelectUnit", script.SelectedButtonClicked);
            Set(script, "_monsterOverrideToggle", Ui<Toggle>(container, "PlayAsMonster"));
            GameObject starting = Ui(selection, "GameStarting");
            Set(script, "_gameStartingContainer", starting);
            Set(script, "_gameStartingText", Label(starting, "StartingText"));
            Set(script, "_gameStartingTimer", Ui(starting, "StartingTimer", typeof(Text), typeof(TimerText)).GetComponent<TimerText>());
            // Both the game-starting part and the selection container start inactive, while the
            // controller on UnitSelection stays active.
            starting.SetActive(false);
            container.SetActive(false);

            // The button each selectable unit gets; its click selects that unit.
            GameObject button = GamePrefabs.Prefab("UI/UnitSelectionButton", typeof(RectTransform), typeof(Image), typeof(Button), typeof(UnitSelectionButtonController));
            var controller = button.GetComponent<UnitSelectionButtonController>();
            Set(controller, "_unitNameText", Label(button, "UnitName"));
            Set(controller, "_unitPortrait", Ui<Image>(button, "Portrait"));
            Set(controller, "_frameImage", button.GetComponent<Image>());
            Set(controller, "_suggestedIndication", Ui(button, "Suggested"));
            Set(controller, "_selectedIndication", Ui(button, "Selected"));
            // The click reaches OnClick through a ClickTarget's persisted call, not through the
            // Button's onClick.
            button.AddComponent<ClickTarget>().Call = new PersistentCall(controller, nameof(UnitSelectionButtonController.OnClick));
            Set(script, "_unitSelectionButtonPrefab", controller);
        }

        private static void BuildRoundEnd(GameObject canvas)
        {
            // Only RoundEndRoot is deactivated at the end, so RoundEndUiController on RoundEnd
            // stays active while its screen is hidden.
            GameObject roundEnd = Ui(canvas, "RoundEnd", typeof(RoundEndUiController));
            var script = roundEnd.GetComponent<RoundEndUiController>();
            GameObject root = Ui(roundEnd, "RoundEndRoot", typeof(Animator));
            GameObject first = Ui(root, "FirstPage");
            GameObject second = Ui(root, "SecondPage", typeof(RoundEndSecondPageController));
            Set(script, "_roundEndUiRoot", root);
            Set(script, "_firstPageGameObject", first);
            Set(script, "_secondPageGameObject", second);
            Set(script, "_roundEndCamera", Ui<Camera>(root, "RoundEndCamera"));
            Set(script, "_monsterWonBackground", Blank("MonsterWon"));
            Set(script, "_armyWonBackground", Blank("ArmyWon"));
            Set(script, "_roundEndScreenBackground", Ui<Image>(root, "Background"));
            // The root's Animator gets the list slide-in controller from RoundEndAnimator.
            Set(script, "_scoreScreenAnimator", RoundEndAnimator(root.GetComponent<Animator>()));
            Set(script, "_armyWonLogoObject", Label(first, "ArmyWon", "ARMY WINS").gameObject);
            Set(script, "_monstersWonLogoObject", Label(first, "MonstersWon", "MONSTERS WIN").gameObject);
            // There are four army slots and two monster slots, and only the army items get a Place
            // text.
            var army = new TopArmyListItem[4];
            for (var i = 0; i < army.Length; i++)
            {
                army[i] = ListItem<TopArmyListItem>(first, "Army" + (i + 1));
                // The place text is a TextMeshProUGUI, while the rest of the item's text comes
                // from Label as a plain Text.
                Set(army[i], "_takenPlaceText", Ui<TextMeshProUGUI>(army[i].gameObject, "Place"));
            }
            Set(script, "_armyListItems", army);
            Set(script, "_monsterListItems", new[] { ListItem<TopMonsterListItem>(first, "Monster1"), ListItem<TopMonsterListItem>(first, "Monster2") });

            var page = second.GetComponent<RoundEndSecondPageController>();
            Set(page, "_dnaChainView", Ui<Cobra.Scripts.Dna.Views.DnaChainView>(second, "DnaChain"));
            // The DnaChainView just created is found again by its name, DnaChain, and given an
            // empty colored-pairs array.
            Set(second.transform.Find("DnaChain").GetComponent<Cobra.Scripts.Dna.Views.DnaChainView>(), "_coloredPairs", new GameObject[0]);
            Set(page, "_armyChestContainer", Ui(second, "ArmyChest"));
            Set(page, "_armyChestImage", Ui<Image>(second, "ArmyChestImage"));
            Set(page, "_crownChestProgressText", Ui<TextMeshProUGUI>(second, "CrownChestProgress"));
            Set(page, "_crownChestProgressionBars", new Image[0]);
            Set(page, "_crownChestImage", Ui<Image>(second, "CrownChestImage"));
            Set(page, "_crownChestStarPosition", Ui(second, "CrownChestStar"));
            Set(page, "_monsterChestImage", Ui<Image>(second, "MonsterChestImage"));
            Set(page, "_monsterLock", Ui<Image>(second, "MonsterLock"));
            Set(page, "_monsterChestMessageText", Ui<TextMeshProUGUI>(second, "MonsterChestMessage"));
            Set(page, "_coinsRewardText", Ui<TextMeshProUGUI>(second, "CoinsReward"));
            Set(page, "_coinContainer", Ui(second, "Coins"));
            Set(page, "_rankRewardText", Ui<TextMeshProUGUI>(second, "RankReward"));
            Set(page, "_rankContainer", Ui(second, "Rank"));
            // A star for each crown point a round can give (three at the most).
            GameObject[] starContainers = new GameObject[3], starStarts = new GameObject[3], stars = new GameObject[3];
            for (var i = 0; i < stars.Length; i++)
            {
                starContainers[i] = Ui(second, "StarContainer" + (i + 1));
                starStarts[i] = Ui(starContainers[i], "StarStart");
                stars[i] = Ui(starContainers[i], "Star");
            }
            // The three arrays line up by index, so index i holds container i + 1 along with its
            // StarStart and Star children.
            Set(page, "_starConainters", starContainers);
            Set(page, "_starStartPosition", starStarts);
            Set(page, "_stars", stars);
            // A single trajectory animator on a Trajectory child goes into the field for the
            // page's trajectory animators.
            Set(page, "_uiElementTrajectoryAnimators", Ui<Cobra.Script.UI.Animation.UiElementTrajectoryAnimator>(second, "Trajectory"));
            Set(script, "_roundEndSecondPageController", page);
            second.GetComponent<Animator>().runtimeAnimatorController = SecondPageController();
            // The root starts inactive, which hides both pages.
            root.SetActive(false);
        }

        /// <summary>The score lists slide in, then the winner's logo bumps; the screen's reset hides them.</summary>
        private static Animator RoundEndAnimator(Animator animator)
        {
            // There are three states, Hidden, slide_in_list_items and Shown, in that order. The
            // middle state carries an OnExitStateMachineBehaviour whose event name matches the
            // state's own name.
            var controller = new RuntimeAnimatorController { name = "RoundEndScreen" };
            controller.AddState("Hidden");
            controller.AddState("slide_in_list_items", ClientUi.Set(ScriptableObject.CreateInstance<OnExitStateMachineBehaviour>(), "_eventName", "slide_in_list_items"));
            controller.AddState("Shown");
            // The SlideInScoreTopLists trigger leads to the slide-in state, which moves on to
            // Shown with a value of 0.5 seconds; the ResetRoundEndScreen trigger leads back to
            // Hidden.
            controller.AddTransition(null, "SlideInScoreTopLists", "slide_in_list_items");
            controller.AddTransition("slide_in_list_items", null, "Shown", 0.5f);
            controller.AddTransition(null, "ResetRoundEndScreen", "Hidden");
            animator.runtimeAnimatorController = controller;
            return animator;
        }

        /// <summary>
        /// The results' second page: the chests come in; with stars earned (ShowStars) the stars' clip sends them to
        /// the crown chest (its animation event); without stars, or after them, the rewards come in.
        /// </summary>
        private static RuntimeAnimatorController SecondPageController()
        {
            // There are four states, and the ShowStars state calls TriggerStarsFlyingEffect at
            // time 0; the method name is taken with nameof, so a rename carries over.
            var controller = new RuntimeAnimatorController { name = "RoundEndSecondPage" };
            controller.AddState("Idle");
            controller.AddState("ShowChests");
            controller.AddState("ShowStars");
            controller.AddState("ShowRewards");
            controller.AddEvent("ShowStars", 0f, nameof(RoundEndSecondPageController.TriggerStarsFlyingEffect));
            controller.AddTransition(null, "Idle", "Idle");
            controller.AddTransition(null, "ShowChests", "ShowChests");
            // ShowStars is reached only from ShowChests, while ShowRewards is reached by either of
            // two triggers, ShowRewards or ShowRewardsAfterStars.
            controller.AddTransition("ShowChests", "ShowStars", "ShowStars");
            controller.AddTransition(null, "ShowRewards", "ShowRewards");
            controller.AddTransition(null, "ShowRewardsAfterStars", "ShowRewards");
            return controller;
        }

        private static T ListItem<T>(GameObject parent, string name) where T : RoundEndListItem
        {
            // Every list item gets three star images, Star1 to Star3, plus a portrait, nickname,
            // background and score.
            var item = Ui<T>(parent, name);
            Set(item, "_portraitTargetImage", Ui<Image>(item.gameObject, "Portrait"));
            Set(item, "_starsImages", new[] { Ui<Image>(item.gameObject, "Star1"), Ui<Image>(item.gameObject, "Star2"), Ui<Image>(item.gameObject, "Star3") });
            Set(item, "_unitNicknameText", Label(item.gameObject, "Nickname"));
            Set(item, "_backgroundGradientImage", Ui<Image>(item.gameObject, "Background"));
            Set(item, "_gainedScoreText", Label(item.gameObject, "Score"));
            return item;
        }

        private static void BuildDebugPanel(GameObject canvas)
        {
            // The open button sits on the Debug node outside the panel, so it stays reachable
            // while the panel is inactive; the close button sits inside the panel.
            GameObject debug = Ui(canvas, "Debug");
            GameObject panel = Ui(debug, "DebugPanel", typeof(InGameDebugPanelUI));
            var script = panel.GetComponent<InGameDebugPanelUI>();
            Button(debug, "OpenDebugPanel", script.OpenDebugPanel);
            Set(script, "_killMonstersButton", Button(panel, "KillMonsters", script.KillMonstersClicked));
            Set(script, "_destroyPortalButton", Button(panel, "DestroyPortal", script.DestroyPortalClicked));
            Set(script, "_forceDisconnectButton", Button(panel, "ForceDisconnect", script.ForceDisconnect));
            Set(script, "_whiteCityModeButton", Button(panel, "WhiteCityMode", script.ToggleWhiteCityMode));
            var cameraLog = Ui<Toggle>(panel, "CameraLog");
            // The toggle's new value is ignored, and every change calls CameraDebugToggleClicked.
            cameraLog.onValueChanged.AddListener(on => script.CameraDebugToggleClicked());
            Set(script, "_cameraLogToggle", cameraLog);
            Button(panel, "CloseDebugPanel", script.CloseDebugPanel);
            // The time scale control carries its own NetworkIdentity next to
            // NetworkedTimeScaleUtility, which gets the label and the slider.
            GameObject timeScale = Ui(panel, "TimeScale", typeof(UnityEngine.Networking.NetworkIdentity), typeof(Assets.Scripts.Utils.Network.NetworkedTimeScaleUtility));
            Set(timeScale.GetComponent<Assets.Scripts.Utils.Network.NetworkedTimeScaleUtility>(), "_timeScaleText", Label(timeScale, "TimeScaleText"));
            Set(timeScale.GetComponent<Assets.Scripts.Utils.Network.NetworkedTimeScaleUtility>(), "_timeScaleSlider", Ui<Slider>(timeScale, "TimeScaleSlider"));
            // The panel starts inactive.
            panel.SetActive(false);
        }
    }
}
