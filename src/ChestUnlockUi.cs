/*
 * Drives the chest-opening screen. Show sorts the chest's items and plays the chest and UI intro.
 * The screen then reveals one focus card at a time: each item, then coins, then gems. Finally it
 * lays out every reward on summary cards, and Hide plays the exit animations. Progress is
 * event-driven: each step registers a handler on an animator's OnExitStateMachineBehaviour
 * instances, and the handler ignores every exit event except the one named in its serialized field
 * and unregisters itself on a match. OnClick uses _isShowingSummary and _screenState to either
 * skip the running animation to its end or move to the next step, while Show resets the shared
 * phase, item index and card counter that the reveal methods advance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AnimatorScripts;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AbilityType = Assets.Scripts.Types.AbilityType;
using Debug = UnityEngine.Debug;
using Random = System.Random;

public class ChestUnlockUi : MonoBehaviour
{
    [SerializeField]
    [Tooltip("The container used to show / hide the summary screen")]
    private GameObject _chestUnlockContainer;

    [Tooltip("The animator controlling the Focus Card")]
    [SerializeField]
    private Animator _focusCardAnimator;

    [Tooltip("The animator controlling the Chest")]
    [SerializeField]
    private Animator _chestAnimator;

    [Tooltip("The animator controlling the UI elements")]
    [SerializeField]
    private Animator _uiAnimator;

    [SerializeField]
    [Tooltip("The UI elements container")]
    private GameObject _uiContainer;
    
    [SerializeField]
    [Tooltip("A fullscreen button over everything that catches clicks instead of other components' UI elements")]
    private GameObject _fullscreenButton;
    
    [SerializeField]
    [Tooltip("The gameobjects containing the chest visuals")]
    private ChestTypeVisual[] _chestTypeVisuals;

    [Tooltip("The text component displaying the amount of cards left")]
    [SerializeField]
    private Text _cardAmountText;

    [Tooltip("The summary card view controllers")]
    [SerializeField]
    private ChestUnlockCardView[] _chestUnlockSummaryCards;

    [SerializeField]
    [Tooltip("The gameobjects containing the focus card background visuals")]
    [Space]
    [Header("Focus Card")]
    private CardTypeVisual[] _focusCardTypeBackgroundVisuals;

    [SerializeField]
    [Tooltip("The focus card ability sprite renderer")]
    private SpriteRenderer _focusCardAbilitySpriteRenderer;

    [SerializeField]
    [Tooltip("The focus card coin image container")]
    private GameObject _coinImageContainer;

    [Tooltip("The focus card gem image container")]
    [SerializeField]
    private GameObject _gemImageContainer;

    [SerializeField]
    [Tooltip("The text component displaying the amount of the focus card")]
    private Text _focusCardQuantityText;

    [Tooltip("The text component displaying the focus card item name")]
    [SerializeField]
    private Text _itemNameText;

    [Tooltip("The text component displaying the focus card unit type (for ability cards)")]
    [SerializeField]
    private Text _abilityUnitText;

    [Tooltip("The image displaying the focus card unit type (for ability cards)")]
    [SerializeField]
    private Image _abilityUnitImage;

    [Tooltip("The image displaying the focus card unit type (for ability cards)")]
    [SerializeField]
    private Image _abilityUnitBackgroundImage;

    [Tooltip("The text component displaying the received focus card's armory level (for ability cards)")]
    [SerializeField]
    private Text _abilityLevelText;

    [SerializeField]
    [Tooltip("The text component displaying the received focus card's armory quantity (for ability cards)")]
    private Text _abilityQuantityText;

    [Tooltip("The container holding the received focus card's quantity bar")]
    [SerializeField]
    private GameObject _abilityQuantityBarContainer;

    [SerializeField]
    [Tooltip("The slider controlling the bar showing the received focus card's quantity")]
    private Slider _abilityQuantityBarSlider;

    [Tooltip("The image of the bar showing the received focus card's quantity")]
    [SerializeField]
    private Image _abilityQuantityBarFillImage;

    [Tooltip("The background image of the bar showing the received focus card's quantity")]
    [SerializeField]
    private Image _abilityQuantityBarBackgroundImage;

    [SerializeField]
    [Tooltip("The container holding the NEW visual")]
    private GameObject _focusCardNewVisual;

    [Tooltip("The renderers for the outer card frame")]
    [SerializeField]
    [Header("Card renderers")]
    [Space]
    private Renderer[] _cardOuterFrameRenderers;

    [Tooltip("The renderers for the inner card frame")]
    [SerializeField]
    private Renderer[] _cardInnerFrameRenderers;

    [SerializeField]
    [Header("Materials")]
    [Space]
    [Tooltip("The materials to use for the outer card frame")]
    private Material[] _cardOuterFrameMaterials;

    [Tooltip("The materials to use for the inner card frame")]
    [SerializeField]
    private Material[] _cardInnerFrameMaterials;
    
    [Space]
    [SerializeField]
    [Header("Colors")]
    [Tooltip("The title color an ability item")]
    private Color _itemTitleTextColor = Color.white;

    [Tooltip("The title color coins")]
    [SerializeField]
    private Color _coinTitleTextColor = Color.yellow;

    [Tooltip("The title color gems")]
    [SerializeField]
    private Color _gemTitleTextColor = Color.red;

    [SerializeField]
    [Tooltip("The unit name text color for an army unit")]
    private Color _armyUnitNameTextColor = Color.red;

    [SerializeField]
    [Tooltip("The unit name text color for a monster unit")]
    private Color _monsterUnitNameTextColor = Color.red;
 
    [Tooltip("The quantity bar color for an upgradable item")]
    [SerializeField]
    private Color _upgradableItemQuantityBarColor = Color.red;

    [SerializeField]
    [Tooltip("The quantity bar background color for an upgradable item")]
    private Color _upgradableItemQuantityBarBackgroundColor = Color.red;

    [SerializeField]
    [Tooltip("The quantity bar color for a non-upgradable item")]
    private Color _nonUpgradableItemQuantityBarColor = Color.red;

    [Tooltip("The quantity bar background color for a non-upgradable item")]
    [SerializeField]
    private Color _nonUpgradableItemQuantityBarBackgroundColor = Color.red;

    [SerializeField]
    [Header("Animator event names")]
    [Space]
    [Tooltip("The name of the Ui Animator in animation on exit event")]
    private string _uiAnimatorInExitEventName = "InExit";

    [SerializeField]
    [Tooltip("The name of the card Animator summary out animation on exit event")]
    private string _cardAnimatorSummaryOutEventName = "SummaryOutExit";

    /// <summary>
    /// Matched by OnSummaryInAnimationComplete to mark the summary as fully shown.
    /// </summary>
    [SerializeField]
    [Tooltip("The name of the card Animator summary out animation on exit event")]
    private string _cardAnimatorSummaryInEventName = "SummaryInExit";

    [SerializeField]
    [Tooltip("The name of the card Animator open animation on exit event")]
    private string _cardAnimatorOpenEventName = "OpenExit";

    /// <summary>
    /// Set in Show; its Items dictionary is replaced there with a rarity-sorted copy, so the
    /// caller's ChestData object ends up holding the new dictionary as well.
    /// </summary>
    private ChestData _currentChestData;
    /// <summary>
    /// Position of the next item to reveal; SetItemFocusCard reads it and then increments it, so it
    /// equals Items.Count once every item has been shown.
    /// </summary>
    private int _currentItemIndex;
    /// <summary>
    /// Set to the total card count by UpdateCardAmountText and decremented in SetAndPlayFocusCard
    /// before each card, so the text shows how many remain after the current one: with 4 cards the
    /// first shows 3 and the last shows 0.
    /// </summary>
    private int _initialCardAmount;
    /// <summary>
    /// Frame material slot shared by coin and gem cards, used for the focus card and passed to
    /// summary cards.
    /// </summary>
    private const int GEM_COINS_FRAME_MATERIAL_INDEX = 3;
    private readonly string COIN_TITLE_STRING = "Coins";
    private readonly string GEM_TITLE_STRING = "Gems";
    /// <summary>
    /// Reveal phase: Item while items are being shown, then Coins, then Gems; Army and Monster are
    /// never stored here.
    /// </summary>
    private CardType _currentFocusCardType;
    /// <summary>
    /// Selects which branch OnClick takes; set by ShowSummary and cleared only in Show.
    /// </summary>
    private bool _isShowingSummary;
    /// <summary>
    /// IsOpening while an in animation plays, IsOpened once it has finished or been skipped,
    /// IsClosing after Hide.
    /// </summary>
    private ScreenState _screenState;
    private OnExitStateMachineBehaviour[] _uiAnimatorOnExitStateMachineBehaviours;
    /// <summary>
    /// Overwritten by TriggerFocusCardInAnimations, ShowSummary and Hide each time they register a
    /// handler, and read by the matching unregister call.
    /// </summary>
    private OnExitStateMachineBehaviour[] _cardAnimatorOnExitStateMachineBehaviours;

    /// <summary>
    /// Raised with true in Show and with false at the end of the frame after the summary-out step
    /// completes.
    /// </summary>
    public event Action<bool> VisibilityChanged;

    private void Awake()
    {
        // Starts hidden; nothing appears until Show is called.
        _chestUnlockContainer.SetActive(false);
    }

    public void Show(ChestData chestData)
    {
        if (chestData == null)
        {
            // A null chest leaves the screen untouched and raises no visibility event.
            Debug.LogError("Tried to show chest unlock screen but chest data is null");
            return;
        }

        _currentChestData = chestData;

        if (_currentChestData.Items != null)
        {
            // OrderBy sorts ascending by the metadata Rarity and is stable, so equal rarities keep
            // their previous order. The reveal and the summary both read this dictionary by
            // position through GetElementAt, so lower rarity values come first.
            _currentChestData.Items = _currentChestData.Items.OrderBy(keyPairValue => DynamicAbilityMetadataManager
                    .GetDynamicAbilityMetadataById(keyPairValue.Key).Rarity).ToDictionary(x => x.Key,
                x => x.Value);
        }
        else
        {
            // An empty dictionary keeps later Count reads valid and makes the Item phase fall
            // straight through to coins, gems or the summary.
            _currentChestData.Items = new Dictionary<AbilityType, int>();
        }

        _currentItemIndex = 0;
        _chestUnlockContainer.SetActive(true);
        _uiContainer.SetActive(true);
        _screenState = ScreenState.IsOpening;
        _isShowingSummary = false;
        // The first card waits for the UI animator's In animation: its InExit event reaches
        // OnUiAnimatorExitInAnimation, which starts the reveal.
        _uiAnimatorOnExitStateMachineBehaviours = _uiAnimator.GetBehaviours<OnExitStateMachineBehaviour>();
        RegisterCallbacksToBehaviours(_uiAnimatorOnExitStateMachineBehaviours, OnUiAnimatorExitInAnimation);
        _uiAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.In);
        _fullscreenButton.SetActive(true);
        VisibilityChanged.SafeInvoke(true);

        // Shows the chest visual for this chest type and triggers the chest animator's In.
        SetChest();
        // UpdateCardAmountText counts items, coins and gems together only in the Item phase, so
        // the phase must be set before it runs.
        _currentFocusCardType = CardType.Item;
        // Example: 3 items, 50 coins and 0 gems start the counter at 4.
        UpdateCardAmountText();
    }

    public void OnClick()
    {
        if (_isShowingSummary)
        {
            switch (_screenState)
            {
                // During SummaryIn a click jumps the summary to its opened pose.
                case ScreenState.IsOpening:
                    SkipToSummaryOpened();
                    break;
                case ScreenState.IsOpened:
                    // Once the summary is fully shown, a click starts closing.
                    Hide();
                    break;
                case ScreenState.IsClosing:
                    // Passing the expected event name makes the handler act as if SummaryOut had
                    // ended, closing at once; it unregisters itself first, so the real event
                    // arriving later no longer reaches it.
                    OnSummaryOutAnimationComplete(_cardAnimatorSummaryOutEventName);
                    break;
                default:
                    break;
            }

            return;
        }

        // While a card animates, a click jumps it to its opened pose. Once it has opened, a click
        // reveals the next card or the summary. IsClosing is ignored here.
        switch (_screenState)
        {
            case ScreenState.IsOpening:
                SkipToCardOpened();
                break;
            case ScreenState.IsOpened:
                SkipToNextCardOpening();
                break;
            default:
                break;
        }
    }

    private void SkipToNextCardOpening()
    {
        // State returns to IsOpening before the next card starts, so a click during its animation
        // skips it; ShowSummary sets its own state when nothing remains.
        _screenState = ScreenState.IsOpening;
        TryShowNextFocusCard();
    }

    private Material GetCardMaterialAtIndex(int materialIndex, bool outerFrame)
    {
        // An index at or past the end of the chosen array is reported with an error log.
        if (materialIndex >= (outerFrame ? _cardOuterFrameMaterials.Length : _cardInnerFrameMaterials.Length))
        {
            Debug.LogErrorFormat("Missing material reference for rarity type {0} on chest unlock card outer frame material array", materialIndex.ToString());
        }

        // outerFrame picks the outer-frame array, otherwise the inner one, with the same index
        // into either.
        return outerFrame ? _cardOuterFrameMaterials[materialIndex] : _cardInnerFrameMaterials[materialIndex];
    }

    private void OnUiAnimatorExitInAnimation(string eventName)
    {
        if (eventName != _uiAnimatorInExitEventName)
        {
            return;
        }

        // Unregistering before the reveal starts makes this a one-shot handler, so the reveal
        // begins once per Show.
        UnregisterCallbacksFromBehaviours(_uiAnimatorOnExitStateMachineBehaviours, OnUiAnimatorExitInAnimation);
        TryShowNextFocusCard();
    }

    private void RegisterCallbacksToBehaviours(OnExitStateMachineBehaviour[] stateMachineBehaviours,
        Action<string> callback)
    {
        // When the animator has no OnExitStateMachineBehaviour nothing is attached, and the step
        // waiting on that event can then only be moved on by OnClick.
        if (stateMachineBehaviours.IsNullOrEmpty())
        {
            Debug.LogError("Tried to register callbacks to behaviours but behaviour array is null or empty");
            return;
        }

        foreach (var t in stateMachineBehaviours)
        {
            // The same delegate goes on every behaviour, which is why each handler filters by
            // event name.
            t.OnStateExitAction += callback;
        }
    }

    private void UnregisterCallbacksFromBehaviours(OnExitStateMachineBehaviour[] stateMachineBehaviours,
        Action<string> callback)
    {
        if (stateMachineBehaviours.IsNullOrEmpty())
        {
            Debug.LogError("Tried to unregister callbacks from behaviours but behaviour array is null or empty");
            return;
        }

        foreach (var t in stateMachineBehaviours)
        {
            // Delegate removal matches by target and method, so passing the same method group as
            // at registration removes it.
            t.OnStateExitAction -= callback;
        }
    }

    private void SkipToCardOpened()
    {
        // Marks the card opened immediately; OnCardInStateExit stays registered until an OpenExit
        // event reaches it.
        _screenState = ScreenState.IsOpened;
        _focusCardAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Opened);
        _uiAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Opened);
    }

    private void SkipToSummaryOpened()
    {
        // Same skip for the summary; OnSummaryInAnimationComplete stays registered until a
        // SummaryInExit event reaches it.
        _screenState = ScreenState.IsOpened;
        _focusCardAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.SummaryOpened);
    }

    /// <summary>
    /// This is the reveal state machine: Item → Coins → Gems → summary. In the Item phase it stays
    /// on Item while unshown items remain. Once items run out, coins are shown only if the chest
    /// has some, otherwise gems if it has some, and otherwise the summary follows straight away.
    /// The Coins phase moves to Gems only when gems are above zero.
    /// </summary>
    private void TryShowNextFocusCard()
    {
        switch (_currentFocusCardType)
        {
            case CardType.Item:
                // Example: with 2 items the first two calls stay on Item, and the third finds
                // index 2 >= Count 2 and moves to Coins, Gems or the summary.
                if (_currentItemIndex >= _currentChestData.Items.Count)
                {
                    if (_currentChestData.Coins > 0)
                    {
                        _currentFocusCardType = CardType.Coins;
                    }
                    else if (_currentChestData.Gems > 0)
                    {
                        _currentFocusCardType = CardType.Gems;
                    }
                    else
                    {
                        ShowSummary();
                        return;
                    }
                }

                break;
            case CardType.Coins:
                if (_currentChestData.Gems > 0)
                {
                    _currentFocusCardType = CardType.Gems;
                }
                else
                {
                    ShowSummary();
                    return;
                }
                break;
            case CardType.Gems:
                // Gems is always the last card, so the next call goes to the summary.
                ShowSummary();
                return;
            default:
                // Army, Monster or any unexpected phase goes to the summary.
                ShowSummary();
                return;
        }

        // Reached only when a card is to be shown; every path to the summary returns before this
        // line.
        SetAndPlayFocusCard();
    }

    private void SetAndPlayFocusCard()
    {
        // Clears the sprite, the coin, gem and NEW visuals and the unit images left from the
        // previous card, so each setter only switches on what it needs.
        ResetFocusCardVisuals();
        // Decremented before the card is filled in, so the number already excludes the card now
        // appearing.
        _initialCardAmount--;
        _cardAmountText.text = _initialCardAmount.ToString();
        CardType cardType;
        int amount;

        switch (_currentFocusCardType)
        {
            case CardType.Item:
                // The item setter also advances _currentItemIndex and returns Army or Monster,
                // never Item.
                cardType = SetItemFocusCard(out amount);
                break;
            case CardType.Coins:
                cardType = SetCoinsFocusCard(out amount);
                break;
            case CardType.Gems:
                cardType = SetGemsFocusCard(out amount);
                break;
            default:
                // Returns before the background, quantity and animations are set, leaving the
                // reset visuals.
                Debug.LogErrorFormat("Tried to show card of type {0} but there is no handling for this type", _currentFocusCardType);
                ShowSummary();
                return;
        }

        // The background uses the returned type, while the quantity prefix still uses the phase.
        SetCardBackground(cardType);
        SetFocusCardQuantityText(amount);
        TriggerFocusCardInAnimations();
    }

    private void TriggerFocusCardInAnimations()
    {
        _focusCardAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.In);
        _uiAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.CardIn);
        // Fetched after the triggers are set; OnCardInStateExit marks the card opened when the
        // focus card animator reports OpenExit.
        _cardAnimatorOnExitStateMachineBehaviours = _focusCardAnimator.GetBehaviours<OnExitStateMachineBehaviour>();
        RegisterCallbacksToBehaviours(_cardAnimatorOnExitStateMachineBehaviours, OnCardInStateExit);
    }

    private void OnCardInStateExit(string eventName)
    {
        if (eventName != _cardAnimatorOpenEventName)
        {
            return;
        }

        // From here a click reveals the next card instead of skipping this one.
        _screenState = ScreenState.IsOpened;
        UnregisterCallbacksFromBehaviours(_cardAnimatorOnExitStateMachineBehaviours, OnCardInStateExit);
    }

    private void SetFocusCardQuantityText(int amount)
    {
        // Items show a multiplier and currencies an addition. N0 adds group separators and no
        // decimals in the current culture, so 1500 coins read +1,500 in an English culture and 3
        // copies read x3.
        var amountText = _currentFocusCardType != CardType.Coins && _currentFocusCardType != CardType.Gems
            ? "x"
            : "+";

        _focusCardQuantityText.text = amountText + amount.ToString("N0");
    }

    private CardType SetGemsFocusCard(out int amount)
    {
        // Returns the phase, Gems, which SetCardBackground uses to pick the gem background.
        var cardType = _currentFocusCardType;

        _gemImageContainer.SetActive(true);

        // Both frames use the shared coin/gem material slot instead of a rarity.
        SetCardFrameRendererMaterials(_cardOuterFrameRenderers, GEM_COINS_FRAME_MATERIAL_INDEX, true);
        SetCardFrameRendererMaterials(_cardInnerFrameRenderers, GEM_COINS_FRAME_MATERIAL_INDEX, false);

        amount = _currentChestData.Gems;

        _itemNameText.text = GEM_TITLE_STRING;
        _itemNameText.color = _gemTitleTextColor;

        // ResetFocusCardVisuals does not touch these texts or the bar, so values from an earlier
        // item card are cleared here.
        _abilityUnitText.text = string.Empty;
        _abilityLevelText.text = string.Empty;
        _abilityQuantityText.text = string.Empty;
        _abilityQuantityBarContainer.SetActive(false);
        _abilityUnitImage.enabled = false;
        _abilityUnitBackgroundImage.enabled = false;

        return cardType;
    }

    private CardType SetCoinsFocusCard(out int amount)
    {
        // Returns Coins, which selects the coin background.
        var cardType = _currentFocusCardType;

        _coinImageContainer.SetActive(true);

        SetCardFrameRendererMaterials(_cardOuterFrameRenderers, GEM_COINS_FRAME_MATERIAL_INDEX, true);
        SetCardFrameRendererMaterials(_cardInnerFrameRenderers, GEM_COINS_FRAME_MATERIAL_INDEX, false);

        amount = _currentChestData.Coins;

        _itemNameText.text = COIN_TITLE_STRING;
        _itemNameText.color = _coinTitleTextColor;
        // Same clearing of item-only texts, bar and unit images as on the gem card.
        _abilityUnitText.text = string.Empty;
        _abilityLevelText.text = string.Empty;
        _abilityQuantityText.text = string.Empty;
        _abilityQuantityBarContainer.SetActive(false);
        _abilityUnitImage.enabled = false;
        _abilityUnitBackgroundImage.enabled = false;

        return cardType;
    }

    private CardType SetItemFocusCard(out int amount)
    {
        // Reads the item at the current position of the rarity-sorted dictionary; Value is the
        // quantity won.
        KeyValuePair<AbilityType, int> currentItemData =
            _currentChestData.Items.GetElementAt(_currentItemIndex);
        amount = currentItemData.Value;
        var dynamicAbilityMetadata =
            DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(currentItemData.Key);
        // The player's armory entry for this ability as held in client state, used for level,
        // progress and the NEW flag.
        var armoryItemData = PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(currentItemData.Key);
        // Unit type decides the background: army units get Army, every other unit type gets
        // Monster.
        var cardType = dynamicAbilityMetadata.UnitType.IsArmyUnitType() ? CardType.Army : CardType.Monster;

        // Rarity is cast to int to index both frame material arrays.
        SetCardFrameRendererMaterials(_cardOuterFrameRenderers, (int)dynamicAbilityMetadata.Rarity, true);
        SetCardFrameRendererMaterials(_cardInnerFrameRenderers, (int)dynamicAbilityMetadata.Rarity, false);

        var spriteImage = SpriteManager.instance.GetAbilityImage(currentItemData.Key);
        _focusCardAbilitySpriteRenderer.sprite = spriteImage;
        SetItemName(currentItemData);
        SetUnitName(dynamicAbilityMetadata.UnitType, armoryItemData);
        SetUnitSprite(dynamicAbilityMetadata.UnitType);
        SetQuantityBar(armoryItemData);
        // Shows the NEW badge when the client state flags this ability's armory id as new.
        var isNew = PlayerMetaStateClientManager.IsAbilityFlaggedAsNew(armoryItemData.Id);
        _focusCardNewVisual.SetActive(isNew);
        // Advancing last means every lookup above uses the same item.
        _currentItemIndex++;
        return cardType;
    }

    private void SetUnitSprite(UnitType unitType)
    {
        // Re-enabled here because ResetFocusCardVisuals disables both images before every card.
        _abilityUnitImage.enabled = true;
        _abilityUnitBackgroundImage.enabled = true;
        var unitSprite = SpriteManager.instance.GetUnitImage(unitType);
        _abilityUnitImage.sprite = unitSprite;
    }

    private void SetUnitName(UnitType unitType, ArmoryItemData armoryItemData)
    {
        _abilityUnitText.text = DisplayNameManager.instance.GetUnitName(unitType);
        // Name color follows the same army check that picks the card background.
        _abilityUnitText.color = unitType.IsArmyUnitType() ? _armyUnitNameTextColor : _monsterUnitNameTextColor;
        _abilityLevelText.text = $"Level {armoryItemData.Level}";
        // Shows held copies against the amount needed for the next upgrade, for example 6/10.
        _abilityQuantityText.text = $"{armoryItemData.Amount}/{armoryItemData.UpgradeData.Amount}";
    }

    private void SetQuantityBar(ArmoryItemData armoryItemData)
    {
        _abilityQuantityBarContainer.SetActive(true);
        // The float casts give a fraction, for example 6/10 → 0.6, where integer division would
        // give 0.
        _abilityQuantityBarSlider.normalizedValue = (float)armoryItemData.Amount / (float)armoryItemData.UpgradeData.Amount;
        // Upgradable once the held amount reaches the requirement, as in 10/10 or 12/10, which
        // switches both bar colors.
        var isUpgradable = armoryItemData.Amount >= armoryItemData.UpgradeData.Amount;
        _abilityQuantityBarFillImage.color = isUpgradable ? _upgradableItemQuantityBarColor : _nonUpgradableItemQuantityBarColor;
        _abilityQuantityBarBackgroundImage.color = isUpgradable ? _upgradableItemQuantityBarBackgroundColor : _nonUpgradableItemQuantityBarBackgroundColor;
    }

    public void SetCardFrameRendererMaterials(Renderer[] cardFrameRenderers, int materialIndex, bool outerFrame)
    {
        // The material is looked up again for each renderer, with the same index and frame choice.
        foreach (var cardFrameRenderer in cardFrameRenderers)
        {
            cardFrameRenderer.material = GetCardMaterialAtIndex(materialIndex, outerFrame);
        }
    }

    private void ResetFocusCardVisuals()
    {
        _focusCardAbilitySpriteRenderer.sprite = null;
        _coinImageContainer.SetActive(false);
        _gemImageContainer.SetActive(false);
        _focusCardNewVisual.SetActive(false);
        _abilityUnitImage.enabled = false;
        _abilityUnitBackgroundImage.enabled = false;
    }

    private void SetItemName(KeyValuePair<AbilityType, int> currentItemData)
    {
        // Item cards use the display name and the item title color; coin and gem cards set their
        // own title and color.
        var abilityName = DisplayNameManager.instance.GetAbilityName(currentItemData.Key);
        _itemNameText.text = abilityName;
        _itemNameText.color = _itemTitleTextColor;
    }

    private void UpdateCardAmountText()
    {
        // Counts cards still to come from the current phase: in Item, every item plus one for
        // coins if any; in Coins, the coin card; any phase adds one for gems. Example: 3 items, 0
        // coins and 20 gems give 4.
        var cardAmount = 0;

        switch (_currentFocusCardType)
        {
            case CardType.Item:
                cardAmount = _currentChestData.Items.Count;
                if (_currentChestData.Coins > 0)
                {
                    cardAmount++;
                }

                break;
            case CardType.Coins:
                cardAmount = 1;
                break;
        }

        if (_currentChestData.Gems > 0)
        {
            cardAmount++;
        }

        _initialCardAmount = cardAmount;
        _cardAmountText.text = cardAmount.ToString();
    }

    private void SetCardBackground(CardType cardBackgroundType)
    {
        // Hides every background first, so only the match stays visible; with no matching entry
        // none is shown.
        foreach (var backgroundTypeVisual in _focusCardTypeBackgroundVisuals)
        {
            backgroundTypeVisual.CardVisual.SetActive(false);
        }

        // Find returns the first entry with this type, or null when none matches.
        var cardTypeVisual = _focusCardTypeBackgroundVisuals.ToList()
            .Find(visual => visual.CardType == cardBackgroundType);

        if (cardTypeVisual != null)
        {
            cardTypeVisual.CardVisual.SetActive(true);
        }
    }

    private void ShowSummary()
    {
        // The summary starts in IsOpening so a click during SummaryIn skips to SummaryOpened.
        _isShowingSummary = true;
        _screenState = ScreenState.IsOpening;

        for (int i = 0; i < _chestUnlockSummaryCards.Length; i++)
        {
            var chestUnlockSummaryCard = _chestUnlockSummaryCards[i];

            // The coins slot sits right after the last item and the gems slot after that, whether
            // or not coins exist. Example: 2 items, 100 coins, 0 gems and 5 slots give item, item,
            // coins, hidden, hidden.
            var abilityItemsAmount = _currentChestData.Items.Count;
            var coinsCard = abilityItemsAmount;
            var gemsCard = coinsCard + 1;

            bool shouldBeVisible = true;

            if (i < abilityItemsAmount)
            {
                var currentItemData = _currentChestData.Items.GetElementAt(i);
                var dynamicAbilityMetadata =
                    DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(currentItemData.Key);
                var cardType = dynamicAbilityMetadata.UnitType.IsArmyUnitType() ? CardType.Army : CardType.Monster;
                var armoryItemData =
                    PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(currentItemData.Key);
                var isNew = PlayerMetaStateClientManager.IsAbilityFlaggedAsNew(armoryItemData.Id);
                // The rarity is passed as an int, the same value used to index the focus card
                // frame materials.
                chestUnlockSummaryCard.Setup(this, cardType, currentItemData.Value, currentItemData.Key, isNew, (int)dynamicAbilityMetadata.Rarity);
            }
            else if (i == coinsCard)
            {
                if (_currentChestData.Coins > 0)
                {
                    // Currency cards carry AbilityType.None, no NEW flag and the shared coin/gem
                    // material index.
                    chestUnlockSummaryCard.Setup(this, CardType.Coins, _currentChestData.Coins, AbilityType.None, false, GEM_COINS_FRAME_MATERIAL_INDEX);
                }
                else
                {
                    shouldBeVisible = false;
                }
            }
            else if (i == gemsCard)
            {
                if (_currentChestData.Gems > 0)
                {
                    chestUnlockSummaryCard.Setup(this, CardType.Gems, _currentChestData.Gems, AbilityType.None, false, GEM_COINS_FRAME_MATERIAL_INDEX);
                }
                else
                {
                    shouldBeVisible = false;
                }
            }
            else
            {
                // Slots past the gems slot are hidden.
                shouldBeVisible = false;
            }

            // Every slot is set visible or hidden on each call, so slots from an earlier, larger
            // chest are hidden again.
            SetCardVisibility(chestUnlockSummaryCard, shouldBeVisible);
        }

        _cardAnimatorOnExitStateMachineBehaviours = _focusCardAnimator.GetBehaviours<OnExitStateMachineBehaviour>();
        // The handler is attached before the trigger, and the summary counts as opened when
        // SummaryInExit arrives.
        RegisterCallbacksToBehaviours(_cardAnimatorOnExitStateMachineBehaviours, OnSummaryInAnimationComplete);
        _focusCardAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.SummaryIn);
        // ForceEmpty clears the UI animator's state while the summary comes in.
        _uiAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ForceEmpty);
    }

    private void OnSummaryInAnimationComplete(string eventName)
    {
        if (eventName != _cardAnimatorSummaryInEventName)
        {
            return;
        }

        // From here a click starts closing.
        _screenState = ScreenState.IsOpened;
        UnregisterCallbacksFromBehaviours(_cardAnimatorOnExitStateMachineBehaviours, OnSummaryInAnimationComplete);
    }

    private static void SetCardVisibility(ChestUnlockCardView chestUnlockSummaryCard, bool show)
    {
        // The quantity text object is toggled along with the card object.
        chestUnlockSummaryCard.gameObject.SetActive(show);
        chestUnlockSummaryCard.CardQuantityText.gameObject.SetActive(show);
    }

    private void SetChest()
    {
        foreach (var typeVisual in _chestTypeVisuals)
        {
            typeVisual.ChestVisual.SetActive(false);
        }

        // Same first-match lookup as the card background, keyed by the chest data's Type.
        var chestTypeVisual = _chestTypeVisuals.ToList().Find(visual => visual.ChestType == _currentChestData.Type);

        if (chestTypeVisual != null)
        {
            chestTypeVisual.ChestVisual.SetActive(true);
        }

        // The chest In trigger is set on every Show, even when no chest visual matched.
        _chestAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.In);
    }

    private void OnSummaryOutAnimationComplete(string eventName)
    {
        if (eventName != _cardAnimatorSummaryOutEventName)
        {
            return;
        }

        // Unregistering first makes this a one-shot handler, so a direct call from OnClick
        // followed by the real SummaryOutExit event runs it only once.
        UnregisterCallbacksFromBehaviours(_cardAnimatorOnExitStateMachineBehaviours, OnSummaryOutAnimationComplete);
        // Both animators get ForceClosed before the container is hidden.
        _focusCardAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ForceClosed);
        _uiAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ForceClosed);

        // Deactivation and the false visibility event are deferred through the promise to the end
        // of the current frame, after the ForceClosed triggers are set.
        PromiseUtils.WaitForEndOfFrame().Done(() =>
        {
            _fullscreenButton.SetActive(false);
            _chestUnlockContainer.SetActive(false);
            VisibilityChanged.SafeInvoke(false);
        });
    }

    public void Hide()
    {
        // IsClosing is set first so a click during the out animations finishes the close through
        // OnClick.
        _screenState = ScreenState.IsClosing;
        _cardAnimatorOnExitStateMachineBehaviours = _focusCardAnimator.GetBehaviours<OnExitStateMachineBehaviour>();
        // Only the focus card animator's SummaryOutExit ends the close; the UI and chest Out
        // animations are not awaited.
        RegisterCallbacksToBehaviours(_cardAnimatorOnExitStateMachineBehaviours, OnSummaryOutAnimationComplete);
        _focusCardAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.SummaryOut);
        _uiAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Out);
        _chestAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Out);
    }
    
    /// <summary>
    /// Item is only a reveal phase; Army and Monster are the background types of item cards; Coins
    /// and Gems serve as both phase and background.
    /// </summary>
    public enum CardType
    {
        Item,
        Army,
        Monster,
        Coins,
        Gems
    }

    /// <summary>
    /// Together with _isShowingSummary, decides what OnClick does.
    /// </summary>
    public enum ScreenState
    {
        IsOpening,
        IsOpened,
        IsClosing
    }

    /// <summary>
    /// Inspector pairing of a chest type with its visual, searched by SetChest.
    /// </summary>
    [Serializable]
    public class ChestTypeVisual
    {
        public ChestType ChestType;
        public GameObject ChestVisual;
    }
    
    /// <summary>
    /// Inspector pairing of a card type with its background visual, searched by SetCardBackground.
    /// </summary>
    [Serializable]
    public class CardTypeVisual
    {
        public CardType CardType;
        public GameObject CardVisual;
    }

    /// <summary>
    /// Plain pair of an ability and a count.
    /// </summary>
    public class AbilityAmount
    {
        public AbilityType AbilityType;
        public int Amount;
    }
}
