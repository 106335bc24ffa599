// Scene 3 (shared elements): what the lobby and the game both use, loaded once (by the persistent debug scene,
// before login) and never unloaded: the top bar, the armory, the rank-up popup, the art and name tables.
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Managers;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.UI;
using Assets.Scripts.UI.MetaTopBar;
using Cobra.Scripts.UI.Store;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.ClientUi;

namespace Host
{
    internal static partial class ClientScenes
    {
        private static void BuildSharedElementsScene()
        {
            // Art and name tables come first, then the top bar, the armory and the rank-up popup;
            // none of these builders takes another's result.
            BuildArtTables();
            BuildTopBar();
            BuildArmory();
            BuildLeveledUpPopup();
        }

        /// <summary>The sprites (blank placeholders) and display names the screens look up.</summary>
        private static void BuildArtTables()
        {
            var sprites = new GameObject("SpriteManager").AddComponent<SpriteManager>();
            // Every non-public instance field of SpriteManager is walked: arrays get an ArtTable
            // of their element type, the StoreCardAbilityBackgroundImageData field gets a single
            // ArtEntry built with null, and any other field is left as it is. These binding flags
            // return no public fields.
            foreach (FieldInfo field in typeof(SpriteManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (field.FieldType.IsArray) field.SetValue(sprites, ArtTable(field.FieldType.GetElementType()));
                else if (field.FieldType == typeof(StoreCardAbilityBackgroundImageData)) field.SetValue(sprites, ArtEntry(field.FieldType, null));
            }
            // Names not listed read as their type split at capitals (DisplayNameManager's own fallback).
            var names = new GameObject("DisplayNameManager").AddComponent<DisplayNameManager>();
            // Every non-public field whose type is a List<T> gets a new empty list of that exact
            // type, made by Activator, so no name has an entry.
            foreach (FieldInfo field in typeof(DisplayNameManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    field.SetValue(names, System.Activator.CreateInstance(field.FieldType));
        }

        /// <summary>The top bar: balance, round timer, and a button per meta screen (the engine's enum argument can't be a persistent one, so each button asks for its screen).</summary>
        private static void BuildTopBar()
        {
            GameObject canvas = Canvas("TopBar");
            // 10, the same order as the lobby's tab bar, so the two bars share one level beneath
            // the canvases that set higher orders.
            canvas.GetComponent<Canvas>().sortingOrder = 10;
            var topBar = canvas.AddComponent<MetaTopBarUIManager>();

            GameObject balanceNode = Node(canvas, "Balance");
            var balance = balanceNode.AddComponent<BalanceUI>();
            // The coin icon Image is made under balanceNode first, so the Find by "CoinsIcon" on
            // the next line finds it and the Animator goes on that icon's GameObject; renaming one
            // of the two names means renaming the other.
            Set(balance, "_currencyIcon", Image(balanceNode, "CoinsIcon"));
            Set(balance, "_coinsIconAnimator", balance.transform.Find("CoinsIcon").gameObject.AddComponent<Animator>());
            Set(balance, "_currencyAmountText", Label(balanceNode, "Coins"));
            // The plus buttons open StoreScreen with a CurrencyButtonNavigationData for coins or
            // gems and null as the middle argument; topBar is captured from this method rather
            // than read through instance.
            Button(balanceNode, "AddCoins", "+", () => topBar.SetMetaScreenType(MetaScreenType.StoreScreen, null, new CurrencyButtonNavigationData(StoreItemType.Coins)));
            Set(balance, "_premiumCurrencyIcon", Image(balanceNode, "GemsIcon"));
            // Same Find pattern as the coins: GemsIcon must already exist under balanceNode.
            Set(balance, "_gemsIconAnimator", balance.transform.Find("GemsIcon").gameObject.AddComponent<Animator>());
            Set(balance, "_premiumCurrencyAmountText", Label(balanceNode, "Gems"));
            Button(balanceNode, "AddGems", "+", () => topBar.SetMetaScreenType(MetaScreenType.StoreScreen, null, new CurrencyButtonNavigationData(StoreItemType.Gems)));
            Set(balance, "_rankAndNextAreanRankText", Label(balanceNode, "Rank"));
            // The rank fill is stored as the Image's RectTransform, not the Image itself.
            Set(balance, "_rankFillBar", Image(balanceNode, "RankFill").rectTransform);
            Set(topBar, "_balanceUi", balance);

            Text timer = Label(canvas, "RoundTimer");
            // The timer label is hidden, and TimerText is added to the same GameObject that Hidden
            // hands back.
            Set(topBar, "_timerText", Hidden(timer.gameObject).AddComponent<TimerText>());
            Set(topBar, "_unitSelection", Hidden(Label(canvas, "UnitSelection", "SELECT YOUR UNIT").gameObject));
        }

        private static void BuildArmory()
        {
            GameObject canvas = Canvas("Armory");
            // ArmoryUiManager sits on the canvas, while its animator, background and stage belong
            // to the container.
            var armory = canvas.AddComponent<ArmoryUiManager>();
            GameObject container = Node(canvas, "ArmoryContainer");
            Set(armory, "_armoryContainer", container);
            Set(armory, "_backgroundImage", Image(container, "Background"));
            Set(armory, "_stage", Node(container, "Stage").transform);
            Set(armory, "_uiAnimator", container.AddComponent<Animator>());

            GameObject unitDisplay = Node(container, "UnitDisplay");
            Set(armory, "_unitDisplay", (RectTransform)unitDisplay.transform);
            var display = unitDisplay.AddComponent<ArmoryUnitDisplay>();
            Set(display, "_pivot", Node(unitDisplay, "Pivot").transform);
            // An empty UnitDisplayData array: the display is given no entries.
            Set(display, "_displayData", new UnitDisplayData[0]);
            Set(armory, "_armoryUnitDisplay", display);

            GameObject unitRow = Node(container, "UnitRow", typeof(ScrollRect));
            var unitButtons = unitRow.AddComponent<ArmoryUnitButtonRow>();
            Set(unitButtons, "_scrollRect", unitRow.GetComponent<ScrollRect>());
            // Both rows are given parentless prefabs; the unit row scrolls through the ScrollRect
            // created on its own node.
            Set(unitButtons, "_armoryUnitButtonPrefab", UnitButtonPrefab());
            Set(armory, "_armoryUnitButtonRow", unitButtons);

            Set(armory, "_primaryAbilityPlaceholder", (RectTransform)Node(container, "PrimaryAbility").transform);
            Set(armory, "_secondaryAbilityPlaceholder", (RectTransform)Node(container, "SecondaryAbility").transform);
            Set(armory, "_abilityDisplayPrefab", AbilityDisplayPrefab());
            var abilityRow = Node(container, "AbilityRow").AddComponent<ArmoryAbilityButtonRow>();
            Set(abilityRow, "_armoryUnitButtonPrefab", AbilityButtonPrefab());
            Set(armory, "_armoryAbilityButtonRow", abilityRow);

            // Select is registered at HandpointerPositionType.ArmorySelectButton, as the upgrade
            // popup's confirm is at its own position below.
            Set(armory, "_selectButton", Pointable(Button(container, "Select", "SELECT", armory.OnSelectButtonClicked), HandpointerPositionType.ArmorySelectButton));
            // The toggle is built hidden, and its Toggle component is read back off the GameObject
            // for the field.
            Set(armory, "_monsterOverrideToggle", Hidden(Toggle(container, "MonsterOverride", "MONSTER OVERRIDE").gameObject).GetComponent<Toggle>());
            Set(armory, "_sideTabRect", (RectTransform)Node(container, "SideTab").transform);

            GameObject infoNode = Node(container, "UnitInfo");
            var info = infoNode.AddComponent<ArmoryUnitInfo>();
            Set(info, "_title", TmpLabel(infoNode, "Title"));
            Set(info, "_unitName", TmpLabel(infoNode, "UnitName"));
            Set(info, "_specialAbilityName", TmpLabel(infoNode, "SpecialAbility"));
            Set(info, "_specialAbilityImage", Image(infoNode, "SpecialAbilityImage"));
            Set(armory, "_armoryUnitInfo", info);

            // Outside the container, which the armory hides in its Awake: the popup and the screen wake first.
            BuildUpgradeAbilityPopup(canvas);
            Set(armory, "_upgradedScreen", BuildUpgradedScreen(canvas));
        }

        private static ArmoryUnitButton UnitButtonPrefab()
        {
            GameObject node = Node((Transform)null, "UnitButton", typeof(Image), typeof(LayoutElement));
            var button = node.AddComponent<ArmoryUnitButton>();
            Wire(node.GetComponent<Button>(), button, nameof(button.OnClicked));
            Set(button, "_image", Image(node, "UnitImage"));
            Set(button, "_backgroundImage", node.GetComponent<Image>());
            Set(button, "_nameText", TmpLabel(node, "Name"));
            // The three markers start hidden, while the unit image and name are visible; Locked
            // carries its own TextMeshPro label.
            Set(button, "_newMarker", Hidden(Label(node, "New", "NEW").gameObject));
            Set(button, "_upgradeMarker", Hidden(Label(node, "Upgrade", "UPGRADE").gameObject));
            GameObject locked = Hidden(Node(node, "Locked"));
            Set(button, "_lockedMarker", locked);
            Set(button, "_lockedText", TmpLabel(locked, "LockedText"));
            return Prefab(button);
        }

        private static ArmoryAbilityDisplay AbilityDisplayPrefab()
        {
            // Every progress part sits under one Progress child, which is also stored as a whole
            // as _progressbarContent.
            GameObject node = Node((Transform)null, "AbilityDisplay");
            var display = node.AddComponent<ArmoryAbilityDisplay>();
            Set(display, "_title", TmpLabel(node, "Title"));
            Set(display, "_abilityImage", Image(node, "AbilityImage"));
            Set(display, "_abilityName", TmpLabel(node, "AbilityName"));
            Set(display, "_abilityLevel", TmpLabel(node, "Level"));
            Set(display, "_newMarker", Hidden(Label(node, "New", "NEW").gameObject));
            Set(display, "_upgradeMarker", Hidden(Label(node, "Upgrade", "UPGRADE").gameObject));
            GameObject progress = Node(node, "Progress");
            Set(display, "_progressbarContent", progress);
            Set(display, "_progressbarSlider", Slider(progress, "Bar"));
            Set(display, "_progressbarText", TmpLabel(progress, "Amount"));
            Set(display, "_progressbarImage", Image(progress, "Fill"));
            Set(display, "_progressbarBgImage", Image(progress, "Back"));
            // Change is wired by name to OnClickedChange and is not stored on the display.
            Button(node, "Change", "CHANGE", display, nameof(display.OnClickedChange));
            return Prefab(display);
        }

        private static ArmoryAbilityButton AbilityButtonPrefab()
        {
            GameObject node = Node((Transform)null, "AbilityButton", typeof(Image));
            var button = node.AddComponent<ArmoryAbilityButton>();
            Wire(node.AddComponent<Button>(), button, nameof(button.OnClicked));
            Set(button, "_backgroundImage", node.GetComponent<Image>());
            Set(button, "_image", Image(node, "Frame"));
            Set(button, "_iconContainerImage", Image(node, "IconContainer"));
            Set(button, "_abilityIconImage", Image(node, "Icon"));
            Set(button, "_nameText", TmpLabel(node, "Name"));
            Set(button, "_levelText", TmpLabel(node, "Level"));
            Set(button, "_newMarker", Hidden(Label(node, "New", "NEW").gameObject));
            Set(button, "_upgradeMarker", Hidden(Label(node, "UpgradeMarker", "UPGRADE").gameObject));
            GameObject progress = Node(node, "Progress");
            Set(button, "_upgradeProgressbarSlider", Slider(progress, "Bar"));
            Set(button, "_upgradeProgressbarText", TmpLabel(progress, "Amount"));
            Set(button, "_progressbarImage", Image(progress, "Fill"));
            Set(button, "_progressbarBgImage", Image(progress, "Back"));
            // The upgrade button has no caption of its own; its title, coin price and coin icon
            // are children, all set up through the button's GameObject.
            Button upgrade = Button(node, "Upgrade", null, button, nameof(button.OnUpgradeClicked));
            Set(button, "_upgradeButton", upgrade);
            Set(button, "_upgradeButtonTitleText", TmpLabel(upgrade.gameObject, "Title", "UPGRADE"));
            Set(button, "_upgradeCoinPriceText", TmpLabel(upgrade.gameObject, "Price"));
            Set(button, "_upgradeButtonCoinImage", Image(upgrade.gameObject, "CoinIcon"));
            Set(button, "_lockImage", Image(node, "Lock"));
            Set(button, "_lockText", TmpLabel(node, "LockText"));
            // Four attribute slots, the same count the upgraded screen below uses.
            Set(button, "_armoryAbilityAttributesPlaceHolder", Attributes(node, 4));
            return Prefab(button);
        }

        /// <summary>
        /// Makes count slots named Attribute1 onward, so a count of 4 gives Attribute1 to
        /// Attribute4; each slot's visible parts sit under a Data child, which the attribute
        /// receives as _atttributeData.
        /// </summary>
        private static ArmoryAbilityAttribute[] Attributes(GameObject parent, int count)
        {
            var attributes = new ArmoryAbilityAttribute[count];
            for (int i = 0; i < count; i++)
            {
                GameObject node = Node(parent, "Attribute" + (i + 1));
                attributes[i] = node.AddComponent<ArmoryAbilityAttribute>();
                GameObject data = Node(node, "Data");
                Set(attributes[i], "_atttributeData", data);
                Set(attributes[i], "_attributeImage", Image(data, "Icon"));
                Set(attributes[i], "_name", TmpLabel(data, "Name"));
                Set(attributes[i], "_valueText", TmpLabel(data, "Value"));
                Set(attributes[i], "_upgradeValueText", TmpLabel(data, "UpgradeValue"));
            }
            return attributes;
        }

        /// <summary>Starts active: its Awake keeps the instance, then hides it until an upgrade asks.</summary>
        private static void BuildUpgradeAbilityPopup(GameObject canvas)
        {
            // Not wrapped in Hidden, since Unity does not run Awake on an inactive object and the
            // popup relies on its Awake.
            GameObject node = Node(canvas, "UpgradeAbilityPopup");
            var popup = node.AddComponent<UpgradeAbilityPopup>();
            Set(popup, "_abilityIcon", Image(node, "AbilityIcon"));
            Set(popup, "_abilityName", TmpLabel(node, "AbilityName"));
            Set(popup, "_abilityLevel", TmpLabel(node, "Level"));
            Set(popup, "_upgradeProgressBar", Slider(node, "Progress"));
            Set(popup, "_upgradeProgressBarText", TmpLabel(node, "ProgressText"));
            // The confirm button has no caption; the cost label is its child, and the button is
            // registered at the upgrade popup's hand-pointer position.
            Button confirm = Pointable(Button(node, "ConfirmUpgrade", null, popup.Upgrade), HandpointerPositionType.UpgradePopupConfirmButton);
            Set(popup, "_upgradeCostText", TmpLabel(confirm.gameObject, "Cost"));
            Button(node, "CloseUpgrade", "X", popup.Close);
        }

        private static UpgradedScreen BuildUpgradedScreen(GameObject canvas)
        {
            GameObject node = Node(canvas, "UpgradedScreen");
            var screen = node.AddComponent<UpgradedScreen>();
            // The node itself stays active; only UpgradedContainer starts hidden, and the
            // animation events below show and hide it.
            GameObject container = Hidden(Node(node, "UpgradedContainer"));
            Set(screen, "_screenContainer", container);
            Set(screen, "_abilityImage", Image(container, "AbilityImage"));
            Set(screen, "_abilityImageOutlineLeft", Image(container, "OutlineLeft"));
            Set(screen, "_abilityImageOutlineRight", Image(container, "OutlineRight"));
            Set(screen, "_abilityFrameLeftImage", Image(container, "FrameLeft"));
            Set(screen, "_abilityFrameRightImage", Image(container, "FrameRight"));
            Set(screen, "_abilityFrameBackground", Image(container, "FrameBackground"));
            Set(screen, "_abilityName", TmpLabel(container, "AbilityName"));
            Set(screen, "_abilityLevel", TmpLabel(container, "Level"));
            Set(screen, "_progressSlider", Slider(container, "Progress"));
            Set(screen, "_progressBarText", TmpLabel(container, "ProgressText"));
            Set(screen, "_armoryAbilityAttributesPlaceHolder", Attributes(container, 4));
            Button(container, "UpgradedOk", "OK", screen.Hide);
            // PopupAnimation and UpgradedScreen both sit on the node that holds the Animator, and
            // Unity sends a clip's events to every component on that object: Hide/ShowContent act
            // on the container given as _content, and the progress and attribute events act on the
            // screen.
            node.GetComponent<Animator>().runtimeAnimatorController = UpgradedScreenController();
            Set(node.AddComponent<TutorialController.PopupAnimation>(), "_content", container);
            return screen;
        }

        /// <summary>
        /// The upgraded screen's animation: its show clip shows the container, then runs the progress bar down and
        /// brings in the attributes (the screen's animation events); its hide hides the container.
        /// </summary>
        private static RuntimeAnimatorController UpgradedScreenController()
        {
            var controller = new RuntimeAnimatorController { name = "UpgradedScreen" };
            controller.AddState("Hidden");
            controller.AddState("Show");
            // Show raises ShowContent at 0, RunProgressBarUpdatedNumber at 0.5 and ShowAttributes
            // at 1, so the container is visible before the bar runs and the attributes come last;
            // entering Hidden raises HideContent at 0.
            controller.AddEvent("Hidden", 0f, nameof(TutorialController.PopupAnimation.HideContent));
            controller.AddEvent("Show", 0f, nameof(TutorialController.PopupAnimation.ShowContent));
            controller.AddEvent("Show", 0.5f, nameof(UpgradedScreen.RunProgressBarUpdatedNumber));
            controller.AddEvent("Show", 1f, nameof(UpgradedScreen.ShowAttributes));
            // Both triggers apply from any state.
            controller.AddTransition(null, "ShowUpgradedScreen", "Show");
            controller.AddTransition(null, "HideUpgradedScreen", "Hidden");
            return controller;
        }

        /// <summary>The rank-up popup of the lobby and of a match's end: active at load as a singleton must be; its animator shows the popup.</summary>
        private static void BuildLeveledUpPopup()
        {
            GameObject canvas = Canvas("LeveledUp");
            // The popup component and its Animator sit on the canvas, and only PopupContainer
            // starts hidden, so the canvas stays active for the popup's code.
            var popup = canvas.AddComponent<LeveledUpPopup>();
            // The animator (no controller here) shows the container; it starts hidden.
            GameObject container = Hidden(Node(canvas, "PopupContainer"));
            Set(popup, "PopupContainer", container);
            // The background blocker starts hidden and closes with Hide(false); the OK at the end
            // closes with Hide(true), so the two ways out differ only in that argument.
            Set(popup, "BackgroundBlocker", Hidden(Button(canvas, "LevelUpBackground", null, () => popup.Hide(false)).gameObject));
            Set(popup, "Animator", canvas.AddComponent<Animator>());
            // Two new-unit slots, each a container with a unit image and a background image.
            GameObject first = Node(container, "FirstNewUnitContainer");
            Set(popup, "FirstNewUnitContainer", first);
            Set(popup, "FirstNewUnit", Image(first, "FirstNewUnit"));
            Set(popup, "FirstNewUnitBackground", Image(first, "FirstNewUnitBackground"));
            GameObject second = Node(container, "SecondNewUnitContainer");
            Set(popup, "SecondNewUnitContainer", second);
            Set(popup, "SecondNewUnit", Image(second, "SecondNewUnit"));
            Set(popup, "SecondNewUnitBackground", Image(second, "SecondNewUnitBackground"));
            Set(popup, "Rank", Image(container, "Rank"));
            Set(popup, "RankText", TmpLabel(container, "RankText"));
            Set(popup, "ArenaName", TmpLabel(container, "ArenaName"));
            Set(popup, "Disclaimer", TmpLabel(container, "Disclaimer"));
            // The ability icons go into two rows, handed over as transforms.
            Set(popup, "AbilitiesTopRow", Node(container, "AbilitiesTopRow").transform);
            Set(popup, "AbilitiesBottomRow", Node(container, "AbilitiesBottomRow").transform);
            // The ability icon template is parentless and has an Animator; Prefab is given its
            // Transform, and the popup receives that Transform's GameObject.
            GameObject icon = Node((Transform)null, "AbilityIcon", typeof(Animator));
            Fill(icon.AddComponent<Assets.Scripts.Abilities.AbilityIcon>());
            Set(popup, "AbilityIconPrefab", Prefab(icon.transform).gameObject);
            Button(container, "LevelUpOk", "OK", () => popup.Hide(true));
        }
    }
}
