// Scene 2's camera and the match's UI: the controls (joysticks, ability buttons, mount button), unit selection,
// round-end results, the HUD (round timer, announcements) and the debug panel; buttons call their scripts' click
// methods. Art is blank: images without sprites.
using System.Collections.Generic;
using Assets.Scripts.AnimatorScripts;
using Assets.Scripts.Managers;
using Assets.Scripts.UI;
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
        private static GameObject Ui(GameObject parent, string name, params System.Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            foreach (System.Type component in components)
            {
                go.AddComponent(component);
            }
            return go;
        }

        private static T Ui<T>(GameObject parent, string name) where T : Component => Ui(parent, name, typeof(T)).GetComponent<T>();

        private static Text Label(GameObject parent, string name, string text = "")
        {
            var label = Ui<Text>(parent, name);
            label.text = text;
            return label;
        }

        private static Button Button(GameObject parent, string name, UnityAction onClick)
        {
            var button = Ui<Button>(parent, name);
            Label(button.gameObject, "Text", name);
            button.onClick.AddListener(onClick);
            return button;
        }

        private static void BuildCamera()
        {
            GameObject camera = Object("CameraManager", typeof(CameraManager), typeof(ManualTimeScaleController));
            GameObject position = Ui(camera, "Position Pivot");
            GameObject rotation = Ui(position, "Rotation Pivot");
            GameObject distance = Ui(rotation, "Distance Pivot");
            GameObject shake = Ui(distance, "Shake Pivot", typeof(Animator));
            Ui(shake, "Main Camera", typeof(Camera), typeof(AudioListener));
            var manager = camera.GetComponent<CameraManager>();
            Set(manager, "_positionPivot", position.transform);
            Set(manager, "_rotationPivot", rotation.transform);
            Set(manager, "_distancePivot", distance.transform);
            Set(manager, "_shakePivot", shake.transform);
            Set(manager, "_manualTimeScaleController", camera.GetComponent<ManualTimeScaleController>());
            var datas = new List<CameraData>();
            foreach (UnitType type in System.Enum.GetValues(typeof(UnitType)))
            {
                var data = new CameraData();
                Set(data, "_unitType", type);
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
        /// The match's own UI. GameUIManager (name selection, waiting, loading, respawn, mini map, announcement, squad
        /// invite) lives in the shared elements scene (3) that the game scene loads; the game scene holds the controls,
        /// the HUD, unit selection, round end and the debug panel.
        /// </summary>
        private static void BuildUi()
        {
            GameObject canvas = Object("GameHud", typeof(RectTransform), typeof(Canvas));
            BuildControls(canvas);
            BuildHud(canvas);
            BuildDebugPanel(canvas);
            GameObject screens = Object("GameScreens", typeof(RectTransform), typeof(Canvas));
            BuildUnitSelection(screens);
            BuildRoundEnd(screens);
        }

        /// <summary>The mobile controls: movement and attack joysticks, three ability buttons and the mount button.</summary>
        private static void BuildControls(GameObject canvas)
        {
            GameObject controls = Ui(canvas, "Controls", typeof(Canvas), typeof(ControlManager));
            GameObject mobile = Ui(controls, "Mobile Controls", typeof(Canvas));
            GameObject fire = Ui(mobile, "Fire Controls");
            var manager = controls.GetComponent<ControlManager>();
            Set(manager, "_mobileControls", mobile);
            Set(manager, "_fireControls", fire);
            Set(manager, "_movementJoystick", ClientUi.Pointable(Ui<UltimateJoystick>(mobile, "Movement Joystick"), Assets.Scripts.Tutorial.Popups.HandpointerPositionType.Joystick));
            Set(manager, "_attackJoystick", Ui<UltimateJoystick>(fire, "Attack Joystick"));
            var buttons = new AbilityCooldownButton[3];
            for (var i = 0; i < buttons.Length; i++)
            {
                GameObject button = Ui(fire, "Ability " + (i + 1), typeof(AbilityCooldownButton));
                GameObject container = Ui(button, "Container");
                GameObject number = Ui(container, "Ability Number");
                var ability = ClientUi.Pointable(button.GetComponent<AbilityCooldownButton>(), Assets.Scripts.Tutorial.Popups.HandpointerPositionType.MainAbilityButton + i);
                Set(ability, "_container", container);
                Set(ability, "_abilityImage", Ui<Image>(container, "Ability Image"));
                Set(ability, "_fillerImage", Ui<Image>(container, "Filler"));
                Set(ability, "_emptyImage", Ui<Image>(container, "Empty"));
                Set(ability, "_buttonClickMask", Ui<Image>(container, "Click Mask"));
                Set(ability, "_cooldownTimerText", Label(container, "Cooldown"));
                Set(ability, "_abilityNumberContainer", number);
                Set(ability, "_abilityNumberCurrent", Label(number, "Current"));
                Set(ability, "_abilityNumberMax", Label(number, "Max"));
                Set(ability, "_fadeInOutImages", new Image[0]);
                Set(ability, "_fillRangeMax", 1f);
                // Held down while pressed, as the scene's event trigger called it.
                var pointer = button.AddComponent<PointerEvents>();
                pointer.Down = new PersistentCall(ability, nameof(AbilityCooldownButton.Clicked));
                pointer.Up = new PersistentCall(ability, nameof(AbilityCooldownButton.Released));
                buttons[i] = ability;
            }
            Set(manager, "_abilityButtons", buttons);

            GameObject mount = Ui(controls, "Mount", typeof(MountableUnitButton));
            GameObject mountButton = Ui(mount, "Mount Button", typeof(Image), typeof(Button));
            Set(mount.GetComponent<MountableUnitButton>(), "_buttonGameobject", mountButton);
            Set(mount.GetComponent<MountableUnitButton>(), "_buttonImage", mountButton.GetComponent<Image>());
            Set(mount.GetComponent<MountableUnitButton>(), "_enterSprite", Blank("Enter"));
            Set(mount.GetComponent<MountableUnitButton>(), "_exitSprite", Blank("Exit"));
            mountButton.GetComponent<Button>().onClick.AddListener(mount.GetComponent<MountableUnitButton>().Clicked);
            mountButton.SetActive(false);
        }

        private static Sprite Blank(string name)
        {
            var sprite = new Sprite();
            sprite.name = name;
            return sprite;
        }

        /// <summary>The HUD: the round timer and the round's victory and defeat announcements.</summary>
        private static void BuildHud(GameObject canvas)
        {
            GameObject hud = Ui(canvas, "HUD");
            Ui(hud, "Round Timer", typeof(RoundTimer));
            GameObject announcements = Ui(hud, "Announcements", typeof(AnnouncementsUi));
            Set(announcements.GetComponent<AnnouncementsUi>(), "_victoryVisualsContainer", Ui(announcements, "Victory"));
            Set(announcements.GetComponent<AnnouncementsUi>(), "_defeatVisualsContainer", Ui(announcements, "Defeat"));
        }

        private static void BuildUnitSelection(GameObject canvas)
        {
            GameObject selection = Ui(canvas, "Unit Selection", typeof(UnitSelectionUIController));
            var script = selection.GetComponent<UnitSelectionUIController>();
            GameObject container = Ui(selection, "Container");
            Set(script, "_container", container);
            Set(script, "_unitGridLayoutGroup", Ui<GridLayoutGroup>(container, "Units"));
            Button(container, "Select Unit", script.SelectedButtonClicked);
            Set(script, "_monsterOverrideToggle", Ui<Toggle>(container, "Play As Monster"));
            GameObject starting = Ui(selection, "Game Starting");
            Set(script, "_gameStartingContainer", starting);
            Set(script, "_gameStartingText", Label(starting, "Starting Text"));
            Set(script, "_gameStartingTimer", Ui(starting, "Starting Timer", typeof(Text), typeof(TimerText)).GetComponent<TimerText>());
            starting.SetActive(false);
            container.SetActive(false);

            // The button each selectable unit gets; its click selects that unit.
            GameObject button = GamePrefabs.Prefab("UI/UnitSelectionButton", typeof(RectTransform), typeof(Image), typeof(Button), typeof(UnitSelectionButtonController));
            var controller = button.GetComponent<UnitSelectionButtonController>();
            Set(controller, "_unitNameText", Label(button, "Unit Name"));
            Set(controller, "_unitPortrait", Ui<Image>(button, "Portrait"));
            Set(controller, "_frameImage", button.GetComponent<Image>());
            Set(controller, "_suggestedIndication", Ui(button, "Suggested"));
            Set(controller, "_selectedIndication", Ui(button, "Selected"));
            button.AddComponent<ClickTarget>().Call = new PersistentCall(controller, nameof(UnitSelectionButtonController.OnClick));
            Set(script, "_unitSelectionButtonPrefab", controller);
        }

        private static void BuildRoundEnd(GameObject canvas)
        {
            GameObject roundEnd = Ui(canvas, "Round End", typeof(RoundEndUiController));
            var script = roundEnd.GetComponent<RoundEndUiController>();
            GameObject root = Ui(roundEnd, "Round End Root", typeof(Animator));
            GameObject first = Ui(root, "First Page");
            GameObject second = Ui(root, "Second Page", typeof(RoundEndSecondPageController));
            Set(script, "_roundEndUiRoot", root);
            Set(script, "_firstPageGameObject", first);
            Set(script, "_secondPageGameObject", second);
            Set(script, "_roundEndCamera", Ui<Camera>(root, "Round End Camera"));
            Set(script, "_monsterWonBackground", Blank("Monster Won"));
            Set(script, "_armyWonBackground", Blank("Army Won"));
            Set(script, "_roundEndScreenBackground", Ui<Image>(root, "Background"));
            Set(script, "_scoreScreenAnimator", root.GetComponent<Animator>());
            Set(script, "_armyWonLogoObject", Ui(first, "Army Won"));
            Set(script, "_monstersWonLogoObject", Ui(first, "Monsters Won"));
            var army = new TopArmyListItem[4];
            for (var i = 0; i < army.Length; i++)
            {
                army[i] = ListItem<TopArmyListItem>(first, "Army " + (i + 1));
                Set(army[i], "_takenPlaceText", Ui<TextMeshProUGUI>(army[i].gameObject, "Place"));
            }
            Set(script, "_armyListItems", army);
            Set(script, "_monsterListItems", new[] { ListItem<TopMonsterListItem>(first, "Monster 1"), ListItem<TopMonsterListItem>(first, "Monster 2") });

            var page = second.GetComponent<RoundEndSecondPageController>();
            Set(page, "_dnaChainView", Ui<Cobra.Scripts.Dna.Views.DnaChainView>(second, "Dna Chain"));
            Set(second.transform.Find("Dna Chain").GetComponent<Cobra.Scripts.Dna.Views.DnaChainView>(), "_coloredPairs", new GameObject[0]);
            Set(page, "_armyChestContainer", Ui(second, "Army Chest"));
            Set(page, "_armyChestImage", Ui<Image>(second, "Army Chest Image"));
            Set(page, "_crownChestProgressText", Ui<TextMeshProUGUI>(second, "Crown Chest Progress"));
            Set(page, "_crownChestProgressionBars", new Image[0]);
            Set(page, "_crownChestImage", Ui<Image>(second, "Crown Chest Image"));
            Set(page, "_crownChestStarPosition", Ui(second, "Crown Chest Star"));
            Set(page, "_monsterChestImage", Ui<Image>(second, "Monster Chest Image"));
            Set(page, "_monsterLock", Ui<Image>(second, "Monster Lock"));
            Set(page, "_monsterChestMessageText", Ui<TextMeshProUGUI>(second, "Monster Chest Message"));
            Set(page, "_coinsRewardText", Ui<TextMeshProUGUI>(second, "Coins Reward"));
            Set(page, "_coinContainer", Ui(second, "Coins"));
            Set(page, "_rankRewardText", Ui<TextMeshProUGUI>(second, "Rank Reward"));
            Set(page, "_rankContainer", Ui(second, "Rank"));
            Set(page, "_starConainters", new GameObject[0]);
            Set(page, "_starStartPosition", new GameObject[0]);
            Set(page, "_stars", new GameObject[0]);
            Set(page, "_uiElementTrajectoryAnimators", Ui<Cobra.Script.UI.Animation.UiElementTrajectoryAnimator>(second, "Trajectory"));
            Set(script, "_roundEndSecondPageController", page);
            root.SetActive(false);
        }

        private static T ListItem<T>(GameObject parent, string name) where T : RoundEndListItem
        {
            var item = Ui<T>(parent, name);
            Set(item, "_portraitTargetImage", Ui<Image>(item.gameObject, "Portrait"));
            Set(item, "_starsImages", new[] { Ui<Image>(item.gameObject, "Star 1"), Ui<Image>(item.gameObject, "Star 2"), Ui<Image>(item.gameObject, "Star 3") });
            Set(item, "_unitNicknameText", Label(item.gameObject, "Nickname"));
            Set(item, "_backgroundGradientImage", Ui<Image>(item.gameObject, "Background"));
            Set(item, "_gainedScoreText", Label(item.gameObject, "Score"));
            return item;
        }

        private static void BuildDebugPanel(GameObject canvas)
        {
            GameObject debug = Ui(canvas, "Debug", typeof(InGameDebugPanelUI));
            var script = debug.GetComponent<InGameDebugPanelUI>();
            Button(debug, "Open Debug Panel", script.OpenDebugPanel);
            GameObject panel = Ui(debug, "Debug Panel");
            Set(script, "_killMonstersButton", Button(panel, "Kill Monsters", script.KillMonstersClicked));
            Set(script, "_destroyPortalButton", Button(panel, "Destroy Portal", script.DestroyPortalClicked));
            Set(script, "_forceDisconnectButton", Button(panel, "Force Disconnect", script.ForceDisconnect));
            Set(script, "_whiteCityModeButton", Button(panel, "White City Mode", script.ToggleWhiteCityMode));
            var cameraLog = Ui<Toggle>(panel, "Camera Log");
            cameraLog.onValueChanged.AddListener(on => script.CameraDebugToggleClicked());
            Set(script, "_cameraLogToggle", cameraLog);
            Button(panel, "Close Debug Panel", script.CloseDebugPanel);
            GameObject timeScale = Ui(panel, "Time Scale", typeof(UnityEngine.Networking.NetworkIdentity), typeof(Assets.Scripts.Utils.Network.NetworkedTimeScaleUtility));
            Set(timeScale.GetComponent<Assets.Scripts.Utils.Network.NetworkedTimeScaleUtility>(), "_timeScaleText", Label(timeScale, "Time Scale Text"));
            Set(timeScale.GetComponent<Assets.Scripts.Utils.Network.NetworkedTimeScaleUtility>(), "_timeScaleSlider", Ui<Slider>(timeScale, "Time Scale Slider"));
            panel.SetActive(false);
        }
    }
}
