/*
 * Shows the player's coins, gems and rank bar, and animates changes to them. Player data comes
 * from PlayerMetaStateClientManager, either at once in Awake if the client instance already exists
 * or when Initialized fires. After that the display refreshes on each PlayerDataUpdated. The Set
 * methods write the texts and remember the last coin and gem amounts. The Run and SetRankAnimated
 * methods tween through those same setters, so the remembered values track what is on screen.
 */
using System;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using static Assets.Scripts.Utils.TweenEases;
using UnityEngine;
using UnityEngine.UI;

public class BalanceUI : MonoBehaviour
{
    [Tooltip("The text displaying the player's currency amount")]
    [SerializeField]
    private Text _currencyAmountText;

    [Tooltip("The text displaying the player's premium currency amount")]
    [SerializeField]
    private Text _premiumCurrencyAmountText;

    [Tooltip("The text displaying the player's rank and the rank needed for next arena")]
    [SerializeField]
    private Text _rankAndNextAreanRankText;

    [Tooltip("The currency icon")]
    [SerializeField]
    private Image _currencyIcon;

    [Tooltip("The premium currency icon")]
    [SerializeField]
    private Image _premiumCurrencyIcon;

    [Tooltip("The Rank fill bar")]
    [SerializeField]
    private RectTransform _rankFillBar;

    [Tooltip("Coins icon's animator")]
    [SerializeField]
    private Animator _coinsIconAnimator;

    [SerializeField, Tooltip("Gems icon animator")]
    private Animator _gemsIconAnimator;

    /// <summary>
    /// Last values passed to SetCurrency and SetPremiumCurrency, including intermediate values of a
    /// running tween.
    /// </summary>
    private int _lastCashAmount;
    private int _lastPremiumCurrencyAmount;

    public int LastCashAmount { get { return _lastCashAmount; } }
    public int LastPremiumCurrency { get { return _lastPremiumCurrencyAmount; } }
    public Text CurrencyAmountText { get { return _currencyAmountText; } }
    public Text PremiumCurrencyAmountText { get { return _premiumCurrencyAmountText; } }
    public RectTransform CoinsCurrencyIconRectTransform { get; private set; }
    public RectTransform GemsCurrencyIconRectTransform { get; private set; }

    private void Awake()
    {
        // Covers a manager initialized before this object woke; the event subscription below
        // covers later initialization.
        if (PlayerMetaStateClientManager.ClientInstance != null)
        {
            OnPlayerMetaStateClientManagerInitialized();
        }

        PlayerMetaStateClientManager.Initialized += OnPlayerMetaStateClientManagerInitialized;

        CoinsCurrencyIconRectTransform = _currencyIcon.GetComponent<RectTransform>();
        GemsCurrencyIconRectTransform = _premiumCurrencyIcon.GetComponent<RectTransform>();
    }

    private void OnDestroy()
    {
        if (PlayerMetaStateClientManager.ClientInstance != null)
        {
            PlayerMetaStateClientManager.ClientInstance.PlayerDataUpdated -= RefreshPlayerDataUi;
        }
        PlayerMetaStateClientManager.Initialized -= OnPlayerMetaStateClientManagerInitialized;
    }

    public void PlayCoinIconBump()
    {
        _coinsIconAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.BumpCurrencyIcon);
    }

    public void PlayGemIconBump()
    {
        _gemsIconAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.BumpCurrencyIcon);
    }

    private void OnPlayerMetaStateClientManagerInitialized()
    {
        // Removing before adding keeps a single PlayerDataUpdated subscription even when this runs
        // both from Awake and from the Initialized event.
        PlayerMetaStateClientManager.ClientInstance.PlayerDataUpdated -= RefreshPlayerDataUi;
        PlayerMetaStateClientManager.ClientInstance.PlayerDataUpdated += RefreshPlayerDataUi;
        PlayerData playerData = PlayerMetaStateClientManager.ClientInstance.PlayerData;
        RefreshPlayerDataUi(playerData);
    }

    public void RefreshPlayerDataUi(PlayerData playerData)
    {
        SetCurrency(playerData.Cash);
        SetPremiumCurrency(playerData.Gems);
        SetRank(PlayerMetaStateClientManager.PrevMaxRankPoints,
            playerData.Rank, PlayerMetaStateClientManager.MaxRankPoints);
    }

    public void SetCurrency(int amount)
    {
        _lastCashAmount = amount;
        // N0 prints a whole number with the current culture's group separators, e.g. 12345 as
        // 12,345 in an English culture.
        _currencyAmountText.text = amount.ToString("N0");
    }

    public void SetPremiumCurrency(int amount)
    {
        _lastPremiumCurrencyAmount = amount;
        _premiumCurrencyAmountText.text = amount.ToString("N0");
    }

    public void RunCoinsBallance(int from, int to, float duration, Action endCallback)
    {
        // Each tweened value goes through SetCurrency, so the text and LastCashAmount follow the
        // animation; endCallback is handed to the tween.
        StartCoroutine(FastTween.Tween(from, to, duration, SetCurrency, EaseType.linear, endCallback));
    }

    public void RunGemsBallance(int from, int to, float duration, Action endCallback)
    {
        StartCoroutine(FastTween.Tween(from, to, duration, SetPremiumCurrency, EaseType.linear, endCallback));
    }

    public void SetRank(int prevMaxArenaRank, int currentRank, int nextArenaRank)
    {
        _rankAndNextAreanRankText.text = string.Format("{0}/{1}", currentRank, nextArenaRank);
        // The bar shows progress within the current arena only. With a previous arena maximum of
        // 400, rank 550 and next maximum 800, the fill is 150 / 400 = 0.375. The float cast keeps
        // the division from truncating to zero.
        int arenaRange = nextArenaRank - prevMaxArenaRank;
        int currentRankInArena = currentRank - prevMaxArenaRank;

        _rankFillBar.localScale = new Vector3((float)currentRankInArena / arenaRange, 1f, 1f);
    }

    /// <summary>
    /// Picks one of three animations, checking level-up before level-down. endCallback runs only
    /// after the last tween of the chosen animation.
    /// </summary>
    public void SetRankAnimated(RankBarAnimationRequest request, Action endCallback)
    {
        if (request.IsLeveledUp)
        {
            PlayRankAnimationLevelUp(request, endCallback);
        }
        else if (request.IsLeveledDown)
        {
            PlayRankAnimationLevelDown(request, endCallback);
        }
        else
        {
            PlayRankAnimatedNoLevelUp(request, endCallback);
        }
    }

    private void PlayRankAnimatedNoLevelUp(RankBarAnimationRequest request, Action endCallback)
    {
        StartCoroutine(FastTween.Tween(request.CurrentRank, request.NewRank, request.AnimationDiration, rank =>
        {
            SetRank(request.CurrentPrevArenaMax, rank, request.CurrentArenaMax);
        }, EaseType.linear, endCallback));
    }

    private void PlayRankAnimationLevelUp(RankBarAnimationRequest request, Action endCallback)
    {
        // Level-up splits the duration in two: the bar fills to the current arena's maximum, then
        // restarts from the new arena's lower bound. Take rank 700 in 400–800 moving to 900 in
        // 800–1200 over 2 seconds. The bar goes from 0.75 to 1 in the first second, then from 0 to
        // 0.25 in the next.
        StartCoroutine(FastTween.Tween(request.CurrentRank, request.CurrentArenaMax, request.AnimationDiration / 2,
            rank =>
            {
                SetRank(request.CurrentPrevArenaMax, rank, request.CurrentArenaMax);
            }, EaseType.linear, () =>
            {
                StartCoroutine(FastTween.Tween(request.NewPrevArenaMax, request.NewRank,
                    request.AnimationDiration / 2, rank =>
                    {
                        SetRank(request.NewPrevArenaMax, rank, request.NewArenaMax);
                    }, EaseType.linear, endCallback));
            }));
    }

    private void PlayRankAnimationLevelDown(RankBarAnimationRequest request, Action endCallback)
    {
        // Level-down mirrors level-up: the bar drains to the current arena's lower bound, then the
        // second half starts full at the new arena's maximum and falls to the new rank.
        StartCoroutine(FastTween.Tween(request.CurrentRank, request.CurrentPrevArenaMax, request.AnimationDiration / 2,
            rank =>
            {
                SetRank(request.CurrentPrevArenaMax, rank, request.CurrentArenaMax);
            }, EaseType.linear, () =>
            {
                StartCoroutine(FastTween.Tween(request.NewArenaMax, request.NewRank,
                    request.AnimationDiration / 2, rank =>
                    {
                        SetRank(request.NewPrevArenaMax, rank, request.NewArenaMax);
                    }, EaseType.linear, endCallback));
            }));
    }
}
