/*
 * Drives one chest slot's button through its states: empty, locked and waiting to start, unlocking
 * on a countdown, and ready to open. Setup resets the slot from server chest data and picks a
 * visual state. A Timer feeds the remaining seconds into the labels and the gem price, then
 * OnTimerDone marks the chest ready. Clicks lead to opening, a gem-unlock popup or a begin-unlock
 * popup, each sending a server request whose callback redraws the slot. The ArmyChestButtonRow
 * singleton is checked so no click goes through while any slot awaits a reply, and
 * ButtonStateUpdated fires after each state change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Analytics.Events.Data;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Notifications.Events;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.Utils;
using Cobra.Scripts.UI.Store;
using MideRel.ServerComms.GameServerComms;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Controls the army chest button. This button is the interface between the
/// player & a player's army chest.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class ArmyChestButton : MonoBehaviour
{
    [Tooltip("The chest button")][SerializeField] private Button _chestButton;
    [Tooltip("Text showing the time left for unlocking")][SerializeField] private TextMeshProUGUI _timerText;
    [Tooltip("The cost in gems to immediately unlock")][SerializeField] private TextMeshProUGUI _gemCost;
    [Tooltip("Contains all the opening chest UI elements")][SerializeField] private GameObject _openingContainer;
    [Tooltip("Text showing the time required for unlocking")][SerializeField] private TextMeshProUGUI _lockedText;
    [Tooltip("Contains all the locked chest UI elements")][SerializeField] private GameObject _lockedContainer;
    [Tooltip("Text showing the chest can be opened")][SerializeField] private TextMeshProUGUI _openText;
    [Tooltip("Text showing the chest's arena")][SerializeField] private TextMeshProUGUI _arenaText;

    [Header("Background Sprite")]
    [Tooltip("Image thats behind the chest")][SerializeField] private Image _backgroundImage;
    /// <summary>
    /// Used by SetBackground only when the chest can be opened now; the sprite on the next line
    /// covers every other state, including an empty slot.
    /// </summary>
    [Tooltip("The color property of the sprite when the chest is available")][SerializeField] private Sprite _chestAvailableBackgroundSprite;
    [Tooltip("The color property of the sprite when the chest is available")][SerializeField] private Sprite _chestUnvailableBackgroundSprite;

    [Header("Chest Sprite")]
    [Space]
    [Tooltip("The color property of the sprite when the chest is available")] [SerializeField] private Color _chestAvailableColor = Color.white;
    /// <summary>
    /// Tint applied to the chest image when the slot holds no chest.
    /// </summary>
    [Tooltip("The color property of the sprite when the chest is unavailable")] [SerializeField] private Color _chestUnavailableColor = new Color(0.25f, 0.25f, 0.40f);
    [Tooltip("Image representing the chest type")][SerializeField] private Image _chestImage;
    [Tooltip("Image of the chest's shadow")][SerializeField] private Image _chestShadowImage;

    /// <summary>
    /// Null for an empty slot; replaced on every Setup call.
    /// </summary>
    private ArmyChestData _chestData;
    /// <summary>
    /// Non-null only while a countdown runs; OnTimerDone and Setup dispose it and set it to null.
    /// </summary>
    private Timer _timer;
    /// <summary>
    /// Slot position sent to the server by the open and unlock requests.
    /// </summary>
    private int _index;
    public RectTransform RectTransform { get; private set; }
    public ArmyChestData ChestData { get { return _chestData;} }
    public bool IsReady { get { return _isReady; } }

    public event Action<ArmyChestButton> ButtonStateUpdated;
    public event Action<ArmyChestButton> PopupOpened;

    private bool _isReady;
    /// <summary>
    /// False before unlocking starts, and again once OnTimerDone sets _isReady and clears the
    /// timer.
    /// </summary>
    public bool IsBeingUnlocked { get { return _isReady == false && _timer != null && _timer.Finished == false ; }}
    /// <summary>
    /// Dereferences _chestData with no null check; it is used only from SetChestExists, where a
    /// chest is known to exist.
    /// </summary>
    public bool HasUnlockTimeLeft { get { return _chestData.OpenEndTime > 0; } }
    /// <summary>
    /// Set through SetInteractability; the row reads it on every button to block clicks anywhere
    /// while one request is pending.
    /// </summary>
    public bool IsAwaitingResponse { get; private set; }

    private void Awake()
    {
        RectTransform = GetComponent<RectTransform>();
    }

    public void Setup(int index, ArmyChestData chestData)
    {
        // Stops the old countdown so it cannot call OnTimerDone on the new data, and lets
        // BeginTimer run, since it refuses while a timer exists.
        if (_timer != null)
        {
            _timer.Dispose();
            _timer = null;
        }

        _isReady = false;
        _index = index;
        _chestData = chestData;

        // Both null and ChestType.None mean an empty slot.
        if (chestData == null || chestData.ChestType == ChestType.None)
        {
            SetNoChest();
        }
        else
        {
            SetChestExists();
        }

        // Raised after the visuals are set, so the row counts the new state.
        ButtonStateUpdated.SafeInvoke(this);
    }

    private void SetChestExists()
    {
        SetInteractability(true);

        _chestImage.enabled = true;
        _chestShadowImage.enabled = true;

        _chestImage.sprite = SpriteManager.instance.GetChestImage(_chestData.ChestType);
        _chestImage.color = _chestAvailableColor;

        // The arena label is shown only for chests whose unlock has not begun.
        _arenaText.gameObject.SetActive(!_chestData.IsActive);

        // An active chest with OpenEndTime above 0 starts counting down; with 0 or less it goes
        // straight to the ready state.
        if (_chestData.IsActive)
        {
            if (HasUnlockTimeLeft)
            {
                BeginTimer(_chestData.OpenEndTime, _chestData.Gems);
            }
            else
            {
                OnTimerDone();
            }
            // The available background is used only when no unlock time remains.
            SetBackground(!HasUnlockTimeLeft);
        }
        else
        {
            SetLockedChest(true);
            _openingContainer.SetActive(false);
            SetBackground(false);
        }
    }

    private void SetNoChest()
    {
        SetInteractability(false);

        _openingContainer.SetActive(false);
        // Only the tint changes; the sprite and the image's enabled flag are left as they were.
        _chestImage.color = _chestUnavailableColor;
        _chestShadowImage.enabled = false;

        SetBackground(false);

        _openText.gameObject.SetActive(false);
        _arenaText.gameObject.SetActive(false);

        SetLockedChest(false);
    }

    private void SetLockedChest(bool isActive)
    {
        _lockedContainer.SetActive(isActive);
        // SetNoChest reaches here with null data, so only the container is toggled.
        if (_chestData == null)
        {
            return;
        }
        // For a chest that has not started unlocking, OpenEndTime is shown as the time the unlock
        // will take.
        _lockedText.text = TimeSpanUtil.GetHourFormattedTime(TimeSpanUtil.AsTimeSpanFromSeconds(_chestData.OpenEndTime));
        _arenaText.text = string.Format("Class {0}", _chestData.Arena);
    }

    private void BeginTimer(int openEndTime, int gemCost)
    {
        // Setup and OnTimerDone clear the field, so a countdown can start again after either.
        if (_timer != null) {
            Debug.LogWarning("Tried to set timer more than once!");
            return;
        }
        _openingContainer.SetActive(true);
        SetLockedChest(false);
        // OnTickCallback receives the remaining seconds; OnTimerDone runs when the count ends.
        _timer = new Timer(openEndTime, OnTickCallback, false, OnTimerDone);
        _gemCost.text = gemCost.ToString("N0");
        SetBackground(false);
        // Fired again so the row sees IsBeingUnlocked as true.
        ButtonStateUpdated.SafeInvoke(this);
    }

    private void OnTimerDone()
    {
        // Stays true until the next Setup resets it.
        _isReady = true;
        _timerText.enabled = true;
        _openingContainer.SetActive(false);

        _openText.gameObject.SetActive(true);
        SetBackground(true);
        ButtonStateUpdated.SafeInvoke(this);

        // The timer is null when SetChestExists calls this directly for a chest with no time left.
        if (_timer != null) {
            _timer.Dispose();
            _timer = null;
        }
    }
    
    private void OnDestroy()
    {
        // Drops subscribers such as the row's handler along with this object.
        ButtonStateUpdated = null;
        PopupOpened = null;

        if (_timer == null) {
            return;
        }
        
        _timer.Dispose();
    }

    private void OnTickCallback(int remainingTime)
    {
        if (_chestData != null) {
            // The price is one gem per started 600 seconds: 1,250 seconds gives 1250/600 ≈ 2.08,
            // rounded up to 3 gems, and 600 seconds gives 1. Tutorial chests cost 0. The price is
            // written back into the chest data, so the popup and HasEnoughGemsToUnlock use the
            // current amount.
            _chestData.Gems = _chestData.ChestType != ChestType.Tutorial
                ? Mathf.CeilToInt(remainingTime / 600f)
                : 0;
            _gemCost.text = _chestData.Gems.ToString("N0");
        }
        _timerText.text = TimeSpanUtil.GetLetterFormattedTime(TimeSpanUtil.AsTimeSpanFromSeconds(remainingTime));
    }

    public void Clicked()
    {
        // Ignores every click while any slot in the row waits for a server reply.
        if (MonoSingleton<ArmyChestButtonRow>.instance.IsAnyButtonAwaitingResponse())
        {
            return;
        }

        // No chest.
        if (_chestData == null || _chestData.ChestType == ChestType.None)
        {
            return;
        }

        // Chest is unlocked, and can be opened.
        if (_isReady)
        {
            // The open label is hidden before the request; OpenChest then disables the button.
            _openText.gameObject.SetActive(false);
            OpenChest();
            return;
        }

        // Chest is unlocking, and can target with gems
        var unlockingButton = MonoSingleton<ArmyChestButtonRow>.instance.GetButtonCurrentlyUnlocking();
        // Whether this chest or another one is unlocking, the gem popup is shown instead of a new
        // unlock; the message tells the two cases apart.
        if (unlockingButton != null)
        {
            ShowOpenWithGemsPopup(unlockingButton);
            return;
        }

        // Chest can be unlocked now.
        ShowUnlockPopup();
    }

    private void ShowOpenWithGemsPopup(ArmyChestButton button)
    {
        string message =
            (button == this) ?
            "Would you like to unlock this chest with gems?" :
            "You already have another chest unlocking.\nWould you like to unlock it with gems?";

        // HasEnoughGems is evaluated once, when the popup is built.
        var openArmyChestWithGemsPopup = new OpenArmyChestWithGemsPopupRequest(
            "Open chest with gems?",
            message,
            PopupButtonType.Confirm,
            _chestData)
        {
            ConfirmClickedCallback = OpenChestForGemsConfirmClickedCallback,
            BackgroundClickCloses = true,
            BodyClickCloses = false,
            HasCloseButton = true,
            HasEnoughGems = HasEnoughGemsToUnlock()
        };

        PopupManager.instance.ShowPopup(openArmyChestWithGemsPopup);
        PopupOpened.SafeInvoke(this);
    }

    private bool HasEnoughGemsToUnlock()
    {
        // _chestData.Gems is kept current by OnTickCallback, so the check uses the price at this
        // moment.
        return PlayerMetaStateClientManager.ClientInstance.PlayerData.Gems >= _chestData.Gems;
    }

    private void OpenChestForGemsConfirmClickedCallback(BasePopupRequest request)
    {
        var openedArmyChestRequest = (OpenArmyChestWithGemsPopupRequest) request;

        // Checked again on confirm, because the balance or the price may have changed while the
        // popup was open.
        if (!HasEnoughGemsToUnlock())
        {
            // The coroutine yields one frame, so the shop prompt is not shown from inside the
            // confirm callback.
            StartCoroutine(ShowNotEnoughGemsPopup());
            return;
        }

        // The paid amount is the chest's price as stored at confirm time.
        var openedData = new OpenedArmyChestWithGemsData
        {
            PaidGems = openedArmyChestRequest.ChestData.Gems,
            Index = openedArmyChestRequest.ChestData.Index,
        };

        // The reply is sent to the button at the chest's Index in the row, found through the row's
        // indexer.
        MetaServerWrapper.OpenArmyChestWithGems(
            openedData,
            MonoSingleton<ArmyChestButtonRow>.instance[openedArmyChestRequest.ChestData.Index].OpenChestWithGemsCallback);
    }

    private IEnumerator ShowNotEnoughGemsPopup()
    {
        yield return null;

        var simplePopupRequest = new BasicTextPopupRequest(
            "Not enough gems!",
            "You ran out of gems, visit the shop to get more",
            PopupButtonType.Confirm,
            "Not enough gems popup")
        {
            ConfirmClickedCallback = OnGoToShopButtonClick,
            BackgroundClickCloses = true
        };

        PopupManager.instance.ShowPopup(simplePopupRequest);
    }

    private void OnGoToShopButtonClick(BasePopupRequest request)
    {
        // Confirming goes to the store screen with its gem items selected.
        var data = new OpenArmyChestButtonNavigationData(StoreItemType.Gems);
        MonoSingleton<MetaTopBarUIManager>.instance.SetMetaScreenType(MetaScreenType.Store, null, data);
    }

    private void OpenChestWithGemsCallback(Response<OpenChestResponse> response)
    {
        // The first check covers a failed request; the second covers the server refusing the open.
        if (!response.IsOk)
        {
            return;
        }

        if (!response.ResponseData.IsOk)
        {
            Debug.Log("Failed - probably you don't have enough gems.");
            return;
        }
        // A successful gem unlock finishes through the normal open path.
        OpenChestCallback(response);
    }

    private void OpenChest()
    {
        // Marks this button as awaiting a reply, which blocks clicks on every button in the row.
        SetInteractability(false, true);
        MetaServerWrapper.OpenArmyChest(_index,OpenChestCallback);
    }

    private void OpenChestCallback(Response<OpenChestResponse> response)
    {
        // On failure the button is re-enabled and the awaiting flag is cleared; the chest stays
        // ready.
        if (!response.IsOk || !response.ResponseData.IsOk)
        {
            SetInteractability(true);
            return;
        }

        // Keeps the data before Setup(null) clears the field, so it can still be removed from the
        // player state.
        var openedChestData = _chestData;

        SetNoChest();
        // Setup with null keeps the index, resets _isReady and the timer, and raises
        // ButtonStateUpdated.
        Setup(_index, null);

        MonoSingleton<LobbyUiManager>.instance.ShowChestUnlock(response.ResponseData.ChestData);
        PlayerMetaStateClientManager.RemoveArmyChest(openedChestData);
        PopupOpened.SafeInvoke(this);
    }

    private void ShowUnlockPopup()
    {
        var beginChestUnlockPopupRequest = new BeginChestUnlockPopupRequest(
            "Begin unlocking chest?",
            PopupButtonType.Confirm,
            _chestData)
        {
            ConfirmClickedCallback = BeginOpenChestConfirmClickedCallback,
            BackgroundClickCloses = true,
            BodyClickCloses = false,
            HasCloseButton = true
        };

        PopupManager.instance.ShowPopup(beginChestUnlockPopupRequest);
        PopupOpened.SafeInvoke(this);
    }

    private void BeginOpenChestConfirmClickedCallback(BasePopupRequest request)
    {
        // Disabled and marked as awaiting until UnlockChestCallback runs.
        SetInteractability(false, true);

        MetaServerWrapper.UnlockArmyChest(_index,UnlockChestCallback);
    }

    private void UnlockChestCallback(Response<UnlockArmyChestResponse> response)
    {
        if (!response.IsOk || !response.ResponseData.IsOk)
        {
            SetInteractability(true);
            return;
        }

        // The awaiting flag must be cleared before BeginTimer raises ButtonStateUpdated. The
        // countdown starts from the server's OpenEndTime, and the first tick replaces the gem
        // label.
        SetInteractability(true);
        BeginTimer(response.ResponseData.OpenEndTime, _chestData.Gems);
    }

    /// <summary>
    /// Changes the interactability of both the UI and the fact that we're currently
    /// awaiting a response from the server.
    /// </summary>
    /// <param name="isInteractable"></param>
    /// <param name="isAwaitingResponse"></param>
    private void SetInteractability(bool isInteractable, bool isAwaitingResponse = false)
    {
        _chestButton.interactable = isInteractable;
        // A call without the second argument always clears the awaiting flag.
        IsAwaitingResponse = isAwaitingResponse;
    }

    private void SetBackground(bool isAvailableToOpen)
    {
        // true selects the available sprite; every other state uses the unavailable one.
        _backgroundImage.sprite = !isAvailableToOpen ? _chestUnvailableBackgroundSprite : _chestAvailableBackgroundSprite;
    }
}
