/*
 * Singleton popup announcing a new arena rank, with up to two newly unlocked units and, in the
 * lobby, the newly available ability icons. Both show paths share SetBasic, which raises the click
 * blocker and fills the unit slots, rank, arena name and disclaimer; the paths then differ in
 * height and in how the show animation is triggered. The lobby path instantiates one icon per item
 * into a one- or two-row layout and reveals the icons from a coroutine after timed delays. Hide
 * destroys those icons and drops the blocker, so each show builds its icons afresh.
 */
using System.Collections;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using SRF;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.Lobby.Popups
{
    public class LeveledUpPopup : MonoSingleton<LeveledUpPopup>
    {
        /// <summary>
        /// Up to this many abilities all go in the top row; more are split across both rows by
        /// GetAbilityPlacment.
        /// </summary>
        private const int MAXIMUM_ABILITIES_IN_ONLY_SINGLE_ROW = 4;
        /// <summary>
        /// Container heights passed to SetPopupHeight; the lobby variant, which also shows ability
        /// rows, is taller.
        /// </summary>
        private const int IN_GAME_HEIGHT = 606;
        private const int LOBBY_HEIGHT = 900;
        private const string IN_GAME_DISCLAIMER = "New units opened and are available. Try them now.";
        private const string LOBBY_DISCLAIMER = "New units and abilities are available. Open chests to find them.";

        [Tooltip("Rank image")]
        [SerializeField]
        private Image Rank;

        [Tooltip("first new unit image")]
        [SerializeField]
        private Image FirstNewUnit;

        [Tooltip("first new unit background image")]
        [SerializeField]
        private Image FirstNewUnitBackground;

        [Tooltip("second new unit image")]
        [SerializeField]
        private Image SecondNewUnit;

        [Tooltip("second new unit background image")]
        [SerializeField]
        private Image SecondNewUnitBackground;

        [SerializeField]
        [Tooltip("popup container")]
        private GameObject PopupContainer;

        [Tooltip("Background click blocker")]
        [SerializeField]
        private GameObject BackgroundBlocker;

        [Tooltip("first new unit container")]
        [SerializeField]
        private GameObject FirstNewUnitContainer;

        [Tooltip("second new unit container")]
        [SerializeField]
        private GameObject SecondNewUnitContainer;

        [Tooltip("ability icon prefab")]
        [SerializeField]
        private GameObject AbilityIconPrefab;

        [Tooltip("abilities top row")]
        [SerializeField]
        private Transform AbilitiesTopRow;

        [Tooltip("abilities bottom row")]
        [SerializeField]
        private Transform AbilitiesBottomRow;

        [Tooltip("disclaimer text")]
        [SerializeField]
        private TextMeshProUGUI Disclaimer;

        [Tooltip("rankText text")]
        [SerializeField]
        private TextMeshProUGUI RankText;

        [Tooltip("arenaName text")]
        [SerializeField]
        private TextMeshProUGUI ArenaName;

        [Tooltip("Popoup Animator")]
        [SerializeField]
        private Animator Animator;

        [Tooltip("The time it take between each ability icon apearing")]
        [SerializeField]
        private float _abilityIconDelayShowTime;

        /// <summary>
        /// One slot per item from the last lobby show, index-aligned with the items; slots stay
        /// null for skipped items and are passed over by the reveal coroutine.
        /// </summary>
        private Animator[] _abilityIconAnimators;

        public bool IsDisplayed { get { return gameObject.activeInHierarchy; } }

        public string Name { get { return "LeveledUpInGamePopup"; } }

        public void Hide(bool isConfirm)
        {
            // Icons are removed here so the next ShowInLobby starts from empty rows.
            DestroyAbilities();
            Animator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Hide);
            SetBackgroundBlocker(false);
        }

        void DestroyAbilities()
        {
            var topRow = AbilitiesTopRow.GetChildren();
            var bottomRow = AbilitiesBottomRow.GetChildren();
            foreach (var child in topRow)
            {
                Destroy(child.gameObject);
            }
            foreach (var child in bottomRow)
            {
                Destroy(child.gameObject);
            }
        }

        public void ShowInGame(ArenaUnlockData arenaUnlockData)
        {
            SetPopupHeight(IN_GAME_HEIGHT);
            SetBasic(arenaUnlockData, false);
            // In game the disclaimer is shown only when at least one unit was unlocked; abilities
            // are not laid out on this path.
            Disclaimer.gameObject.SetActive((arenaUnlockData.Roles != null && arenaUnlockData.Roles.Length > 0));
            Animator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ShowLeveledUpPoup);
        }

        public void ShowInLobby(ArenaUnlockData arenaUnlockData)
        {
            SetPopupHeight(LOBBY_HEIGHT);
            SetBasic(arenaUnlockData, true);
            SetAbilities(arenaUnlockData.Items);
            // In the lobby either new units or new items justify the disclaimer; null arrays count
            // as empty.
            var showDisclaimer = (arenaUnlockData.Roles != null && arenaUnlockData.Roles.Length > 0) ||
                                 (arenaUnlockData.Items != null && arenaUnlockData.Items.Length > 0);
            Disclaimer.gameObject.SetActive(showDisclaimer);
            // The show trigger is deferred to the coroutine rather than fired directly as in
            // ShowInGame.
            StartCoroutine(ShowInLobbyWithDelay());
        }

        private IEnumerator ShowInLobbyWithDelay()
        {
            // Timeline: 2 s wait, popup show trigger, another 2 s, then one icon every
            // _abilityIconDelayShowTime seconds. Null slots are skipped without waiting, so items
            // [Bite, X, Y] reveal X and Y with one delay after each.
            yield return new WaitForSeconds(2);
            Animator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ShowLeveledUpPoup);
            yield return new WaitForSeconds(2);
            for (var i = 0; i < _abilityIconAnimators.Length; i++)
            {
                if (_abilityIconAnimators[i] == null)
                {
                    continue;
                }
                _abilityIconAnimators[i].TrySetTrigger(AnimatorConsts.AnimatorParameterName.Show);
                yield return new WaitForSeconds(_abilityIconDelayShowTime);
            }
        }

        private void SetBasic(ArenaUnlockData arenaUnlockData, bool isLobby)
        {
            // The background click blocker stays active until Hide turns it off.
            SetBackgroundBlocker(true);
            SetNewUnits(arenaUnlockData.Roles);
            SetRank(arenaUnlockData.NewArena);
            SetDisclaimer(isLobby);
        }

        void SetPopupHeight(int height)
        {
            // The container's current width is kept; only the height changes.
            var rectTransform = (RectTransform)PopupContainer.transform;
            rectTransform.sizeDelta = new Vector2(
                rectTransform.rect.width,
                height);
        }

        void SetAbilities(ArmoryItemData[] items)
        {
            if (items == null)
            {
                // An empty array keeps the reveal loop in ShowInLobbyWithDelay valid when there
                // are no items.
                _abilityIconAnimators = new Animator[0];
                return;
            }
            _abilityIconAnimators = new Animator[items.Length];
            for (var i = 0; i < items.Length; i++)
            {
                // Bite gets no icon and its slot stays null. It still counts toward items.Length,
                // so the rest are placed as if it were present.
                if (items[i].Id == AbilityType.Bite)
                {
                    continue;
                }
                var abilityIcon = Instantiate(AbilityIconPrefab);
                // Position is 1-based for GetAbilityPlacment.
                var row = GetAbilityPlacment(items.Length, i + 1);
                // A row is activated only when an icon is placed in it.
                row.gameObject.SetActive(true);
                // Passing false for worldPositionStays keeps the prefab's local layout values
                // under the row instead of preserving its world position.
                abilityIcon.transform.SetParent(row, false);
                abilityIcon.GetComponent<AbilityIcon>().SetAbilityIcon(items[i].Id);
                _abilityIconAnimators[i] = abilityIcon.GetComponent<Animator>();
            }
        }

        /// <summary>
        /// Returns the row for the 1-based position current out of total items. Even totals put
        /// (total+2)/2 in the top row: total 6 puts positions 1-4 on top and 5-6 below. Odd totals
        /// put (total+1)/2 on top: total 5 puts positions 1-3 on top and 4-5 below. Up to
        /// MAXIMUM_ABILITIES_IN_ONLY_SINGLE_ROW items, all stay on top.
        /// </summary>
        private Transform GetAbilityPlacment(int total, int current)
        {
            if (total <= MAXIMUM_ABILITIES_IN_ONLY_SINGLE_ROW)
            {
                return AbilitiesTopRow;
            }

            var isEven = total % 2 == 0;
            if (isEven)
            {
                var aboveMiddle = current <= (total + 2) / 2;
                return aboveMiddle ? AbilitiesTopRow : AbilitiesBottomRow;
            }
            var aboveMiddleOdd = current <= (total + 1) / 2;
            return aboveMiddleOdd ? AbilitiesTopRow : AbilitiesBottomRow;
        }

        void SetBackgroundBlocker(bool isActive)
        {
            BackgroundBlocker.SetActive(isActive);
        }

        void SetNewUnits(UnitType[] newUnits)
        {
            // Both slots are hidden first so units from a previous show do not linger when fewer
            // are unlocked now.
            SetActiveStateOfNewUnits(false, false);
            if (newUnits == null)
            {
                return;
            }
            switch (newUnits.Length)
            {
                case 0:
                    break;
                case 1:
                    SetFirstNewUnit(newUnits[0]);
                    SetActiveStateOfNewUnits(true, false);
                    break;
                case 2:
                    SetFirstNewUnit(newUnits[0]);
                    SetSecondNewUnit(newUnits[1]);
                    SetActiveStateOfNewUnits(true, true);
                    break;
                // More than two units cannot be displayed; both slots stay hidden and an error is
                // logged.
                default:
                    Debug.LogError("Received illegal number of Units at end of round, LevelUPInGamePopup");
                    break;
            }
        }

        void SetActiveStateOfNewUnits(bool firstUnit, bool secondUnit)
        {
            FirstNewUnitContainer.SetActive(firstUnit);
            SecondNewUnitContainer.SetActive(secondUnit);
        }

        void SetDisclaimer(bool isLobby)
        {
            Disclaimer.text = !isLobby ? IN_GAME_DISCLAIMER : LOBBY_DISCLAIMER;
        }

        void SetFirstNewUnit(UnitType unitType)
        {
            SetNewUnit(unitType, FirstNewUnit, FirstNewUnitBackground);
        }

        void SetSecondNewUnit(UnitType unitType)
        {
            SetNewUnit(unitType, SecondNewUnit, SecondNewUnitBackground);
        }

        void SetNewUnit(UnitType unitType, Image newUnit, Image unitBackground)
        {
            newUnit.sprite = SpriteManager.instance.GetUnitImage(unitType);
            // The background follows the unit's side: army unit types get the Orc background,
            // every other type the Troll one.
            var unitMetaType = unitType.IsArmyUnitType() ? UnitMetaType.Orc : UnitMetaType.Troll;
            unitBackground.sprite = SpriteManager.instance.GetUnitTypeBackgroundImage(unitMetaType);
        }

        void SetRank(int rank)
        {
            // One rank value drives the rank sprite, the "Class N" label and the arena name, e.g.
            // rank 3 shows "Class 3".
            Rank.sprite = SpriteManager.instance.GetRankImage(rank);
            RankText.text = string.Format("Class {0}", rank);
            ArenaName.text = DisplayNameManager.instance.GetArenaName(rank);
        }

        protected override void InternalInit()
        {
        }

        protected override void InternalOnDestroy()
        {
        }
    }
}
