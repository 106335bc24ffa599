/*
 * Runs the second page of the round-end screen for the local player. ShowSecondPage stores the
 * round result, or builds a neutral one from the current client state when the result has no Id.
 * It then resets the star sprites, plays the DNA fill, fills the rank, coin and chest widgets, and
 * starts an Animator sequence scaled to the page time. When the result has stars and no star chest
 * is held, the stars are revealed first; TriggerStarsFlyingEffect then flies them to the crown
 * chest, adds the crown points and shows the rewards. Otherwise the rewards appear after a short
 * delay. Last, the top bar tweens the currencies and rank, and the client player state is
 * overwritten.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;
using Cobra.Scripts.Dna.Views;
using Cobra.Script.UI.Animation;
using TMPro;

[RequireComponent(typeof(Animator))]
public class RoundEndSecondPageController : MonoBehaviour
{
    #region Constansts

    /// <summary>
    /// Each delay except DELAY_AFTER_PROGRESSBAR_UPDATE is a fraction of _timeForSecondScreen, not
    /// a number of seconds; with a 5-second page, the rewards trigger after 0.2 × 5 = 1 second.
    /// </summary>
    private const float DELAY_BEFORE_SHOW_REWARDS = .2f;
    private const float DELAY_BEFORE_SHOW_STAR = .05f;
    private const float DELAY_AFTER_DELAY_BEFORE_STAR_FLY_DYNAMIC = .02f;
    private const float DELAY_AFTER_STAR_FLY_STATIC = .07f;
    private const float DELAY_AFTER_STAR_FLY = .01f;
    /// <summary>
    /// Used as raw seconds between progress bars, so it does not scale with the page time.
    /// </summary>
    private const float DELAY_AFTER_PROGRESSBAR_UPDATE = .05f;

    private const float EXPECTED_SEQUENCE_LENGTH = 10.0f;

    private const float CURRENCY_TWEEN_TIME = 2f;

    /// <summary>
    /// Together with MAX_NUMBER_OF_MUTATION_POINTS, maps mutation points onto how many DNA pairs
    /// are coloured.
    /// </summary>
    private const float MAX_NUMBER_OF_DNA_PAIRS_TO_COLOR = 8.0f;
    private const float MAX_NUMBER_OF_MUTATION_POINTS = 65.0f;

    /// <summary>
    /// The negative format adds no sign because the number already carries its own minus.
    /// </summary>
    private const string POSITIVE_SECOND_SCREEN_NUMBER_FORMAT = "+{0}";
    private const string NEGATIVE_SECOND_SCREEN_NUMBER_FORMAT = "{0}";

    private const string MONSTER_CHEST_AVAILBLE = "Available";
    private const string MONSTER_CHEST_NOT_AVAILABLE = "Win as monster";
    private const float RANK_UPDATE_ANIMATION_TIME = 1f;

    #endregion

    #region Private Members

    /// <summary>
    /// Created only when a chest has a positive countdown and is not already held; their tick
    /// handlers overwrite the chest texts.
    /// </summary>
    protected Timer MonsterChestTimer { get; private set; }
    protected Timer CrownChestTimer { get; private set; }

    private int _mutationPoints;
    private float _timeForSecondScreen;
    private Animator _animator;
    /// <summary>
    /// Single source for every later step, including coroutines and timer callbacks that run after
    /// ShowSecondPage returns.
    /// </summary>
    private RoundOverPlayerResult _storedRoundOverPlayerResult;

    #endregion

    #region Serialize Fields

    [Tooltip("DNA view")]
    [Header("Second Page")]
    [Space]
    [SerializeField]
    private DnaChainView _dnaChainView;

    [Tooltip("Army chest Container")]
    [Space]
    [Header("Army Chest")]
    [SerializeField]
    private GameObject _armyChestContainer;

    [Tooltip("Army chest image")]
    [SerializeField]
    private Image _armyChestImage;

    [Tooltip("Crown chest progress Text")]
    [Space]
    [Header("Crown Chest")]
    [SerializeField]
    private TextMeshProUGUI _crownChestProgressText;

    [Tooltip("Crown chest progress bars")]
    [SerializeField]
    private Image[] _crownChestProgressionBars;

    [Tooltip("Crown chest image")]
    [SerializeField]
    private Image _crownChestImage;

    [Tooltip("Crown chest image")]
    [SerializeField]
    private GameObject _crownChestStarPosition;

    [Tooltip("Monster chest image")]
    [Space]
    [Header("Monster Chest")]
    [SerializeField]
    private Image _monsterChestImage;

    [Tooltip("Monster lock image")]
    [SerializeField]
    private Image _monsterLock;

    [Tooltip("Monster chest message text")]
    [SerializeField]
    private TextMeshProUGUI _monsterChestMessageText;

    [Tooltip("Text component displays coins reward amount")]
    [Space]
    [Header("Coins")]
    [SerializeField]
    private TextMeshProUGUI _coinsRewardText;

    [Tooltip("Coin Container")]
    [SerializeField]
    private GameObject _coinContainer;

    [Tooltip("Text component displays rank reward amount")]
    [Space]
    [Header("Rank")]
    [SerializeField]
    private TextMeshProUGUI _rankRewardText;

    [Tooltip("Rank chest Container")]
    [SerializeField]
    private GameObject _rankContainer;

    [Tooltip("Color used to display positive amount of rank points")]
    [SerializeField]
    private Color _positiveRankColor;

    [Tooltip("Color used to display negative amount of rank points")]
    [SerializeField]
    private Color _negativeRankColor;

    [Tooltip("Containers of the rewarded stars")]
    [Space]
    [Header("Stars")]
    [SerializeField]
    private GameObject[] _starConainters;

    [Tooltip("Star start position")]
    [SerializeField]
    private GameObject[] _starStartPosition;

    [Tooltip("Stars")]
    [SerializeField]
    private GameObject[] _stars;

    [Tooltip("Trajectory components of rewarded stars")]
    [SerializeField]
    private UiElementTrajectoryAnimator _uiElementTrajectoryAnimators;

    #endregion

    #region Public Methods

    public void ShowSecondPage(RoundOverPlayerResult roundOverPlayerResult, int mutationPoints, float timeForSecondScreen)
    {
        _timeForSecondScreen = timeForSecondScreen;
        _mutationPoints = mutationPoints;
        _storedRoundOverPlayerResult = roundOverPlayerResult;

        // An empty Id means no server result; the default copies the client's current cash and
        // rank, so the coin and rank rewards come out zero and hidden.
        bool hasRoundResult = !string.IsNullOrEmpty(_storedRoundOverPlayerResult.Id);
        if (!hasRoundResult)
            _storedRoundOverPlayerResult = GetDefaultRoundOverResult();

        // Stars are reset before any star animation starts so a previous flight's positions do not
        // carry over.
        ResetStarPositionsAndScale();
        SetMutation();
        SetRewards();

        StartAnimations();

        // Must follow SetRewards: SetCoinReward compares against the client's stored cash, which
        // UpdatePlayerData later overwrites with the new total.
        UpdateTopBarData();
    }

    private RoundOverPlayerResult GetDefaultRoundOverResult()
    {
        var defaultRoundOverPlayerResult = new RoundOverPlayerResult
        {
            Id = PlayerMetaStateClientManager.PlayerId,
            Arena = PlayerMetaStateClientManager.Arena,
            Cash = PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash,
            ChestType = ChestType.None,
            CrownPoints = 0,
            Gems = PlayerMetaStateClientManager.ClientInstance.PlayerData.Gems,
            MaxRankPoints = PlayerMetaStateClientManager.MaxRankPoints,
            TotalRankPoints = PlayerMetaStateClientManager.PlayerRank,
            RankPoints = 0,
            ReceivedCrownChest = false,
            ReceivedMonsterChest = false,
        };
        return defaultRoundOverPlayerResult;
    }

    private void StartAnimations()
    {
        // Fetched lazily, since ShowSecondPage may run before anything else has cached it.
        if (_animator == null)
        {
            _animator = GetComponent<Animator>();
        }

        // Scales the animator so the sequence, authored for 10 seconds, fits the given time; for
        // example 5 seconds gives speed 2.
        _animator.speed = EXPECTED_SEQUENCE_LENGTH / _timeForSecondScreen;

        // Idle and ShowChests are both set as triggers; the controller's transitions decide how
        // they are consumed.
        _animator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Idle]);
        _animator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.ShowChests]);

        // Stars run only when the round gave stars and no star chest is held; otherwise the
        // rewards are shown directly after a delay.
        if (_storedRoundOverPlayerResult.StarPoints > 0 && !PlayerMetaStateClientManager.HasStarChest)
        {
            TurnOnStarContainers();
            StartCoroutine(StartStarAnimation());
        }
        else
            StartCoroutine(ShowRewardsWithDelay());
    }

    private void TurnOnStarContainers()
    {
        for (int i = 0; i < _starConainters.Length; i++)
        {
            // With StarPoints 2 and three containers, containers 0 and 1 are shown and 2 is
            // hidden.
            bool active = i < (_storedRoundOverPlayerResult.StarPoints);
            _starConainters[i].SetActive(active);
        }
    }

    private IEnumerator ShowRewardsWithDelay()
    {
        yield return new WaitForSeconds(_timeForSecondScreen * (DELAY_BEFORE_SHOW_REWARDS));
        _animator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.ShowRewards]);
    }

    private IEnumerator StartStarAnimation()
    {
        yield return new WaitForSeconds(_timeForSecondScreen * DELAY_BEFORE_SHOW_STAR);
        // The star count is handed to the Animator by parameter name, unlike the hashed triggers
        // used elsewhere.
        _animator.SetInteger("ShowStars", _storedRoundOverPlayerResult.StarPoints);
    }

    /// <summary>
    /// Public entry that runs the flight as a coroutine, because the flight waits between stars.
    /// </summary>
    public void TriggerStarsFlyingEffect()
    {
        StartCoroutine(StarsFlyingEffect());
    }

    private IEnumerator StarsFlyingEffect()
    {
        // Needs _stars and _starStartPosition to hold at least StarPoints entries, since both are
        // indexed by i.
        for (int i = 0; i < _storedRoundOverPlayerResult.StarPoints; i++)
        {
            var request = new ExistsElementTrajectoryAnimationRequest();
            // The star object is kept at the crown chest rather than destroyed when it arrives.
            request.DestroyWhenTargetReached = false;

            request.ElementToAnimate = _stars[i].gameObject.transform;
            request.FromPosition = _starStartPosition[i].gameObject.transform.position;
            request.ToPosition = _crownChestStarPosition.transform.position;

            _uiElementTrajectoryAnimators.AnimateElement(request);

            yield return new WaitForSeconds(_timeForSecondScreen * DELAY_AFTER_STAR_FLY);
        }

        // Crown points are added only after every star has been launched.
        UpdateCrownChest();
        // The wait grows with the star count; for 3 stars and a 10-second page it is (0.07 + 0.02
        // × 3) × 10 = 1.3 seconds.
        yield return new WaitForSeconds(_timeForSecondScreen * (DELAY_AFTER_STAR_FLY_STATIC + DELAY_AFTER_DELAY_BEFORE_STAR_FLY_DYNAMIC * _storedRoundOverPlayerResult.StarPoints));
        _animator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.ShowRewardsAfterStars]);
    }

    /// <summary>
    /// Puts every star back at scale one and local position zero, undoing earlier flights.
    /// </summary>
    public void ResetStarPositionsAndScale()
    {
        for (int i = 0; i < _stars.Length; i++)
        {
            var rectTransform = (RectTransform)_stars[i].gameObject.transform;
            rectTransform.localScale = Vector3Util.One;
            rectTransform.localPosition = Vector3Util.Zero;
        }
    }

    private void SetRewards()
    {
        SetRankReward(_storedRoundOverPlayerResult.RankPoints);
        SetCoinReward(_storedRoundOverPlayerResult.Cash);
        DisplayRewardedChests(_storedRoundOverPlayerResult.ReceivedMonsterChest, _storedRoundOverPlayerResult.ReceivedCrownChest, _storedRoundOverPlayerResult.ChestType);
    }

    private void SetMutation()
    {
        _dnaChainView.gameObject.SetActive(true);
        int dnaPairsToColor = NumberOfDnaPairsToColor();
        _dnaChainView.PlayAnimation(dnaPairsToColor);
    }

    private int NumberOfDnaPairsToColor()
    {
        // Clamped to 0..65 and scaled to 8 pairs; 30 points gives 30 / 65 × 8 ≈ 3.69, rounded to
        // 4; 100 points gives 8; negative values give 0.
        float dnaPairsToColorDecimal =
            (Mathf.Clamp(_mutationPoints, 0, MAX_NUMBER_OF_MUTATION_POINTS) / MAX_NUMBER_OF_MUTATION_POINTS) * (MAX_NUMBER_OF_DNA_PAIRS_TO_COLOR);

        return (int)Mathf.Round(dnaPairsToColorDecimal);
    }

    private void SetRankReward(int rankPoints)
    {
        // A zero change hides the rank widget, so the colour and format below only ever see
        // non-zero values.
        bool active = rankPoints != 0;
        _rankContainer.SetActive(active);

        if (!active)
            return;

        _rankRewardText.color = (rankPoints >= 0) ? _positiveRankColor : _negativeRankColor;

        // 12 shows as "+12" and −5 as "-5".
        string numberFormat = rankPoints > 0 ? POSITIVE_SECOND_SCREEN_NUMBER_FORMAT
                                             : NEGATIVE_SECOND_SCREEN_NUMBER_FORMAT;

        SetText(rankPoints, _rankRewardText, numberFormat);
    }

    private void SetCoinReward(int cash)
    {
        // The reward is the result's total cash minus the cash the client still holds; 1500
        // against 1200 shows "+300", and zero or less hides the widget.
        int cashDifference = cash - PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash;
        bool active = cashDifference > 0;
        _coinContainer.SetActive(active);

        if (!active)
            return;

        SetText(cashDifference, _coinsRewardText, POSITIVE_SECOND_SCREEN_NUMBER_FORMAT);
    }

    private void DisplayRewardedChests(bool receivedMonsterChest, bool receivedCrownChest, ChestType receivedArmyChest)
    {
        SetMonsterChest(receivedMonsterChest);
        SetCrownChest(PlayerMetaStateClientManager.CrownChestPoints, receivedCrownChest);
        SetArmyChest(receivedArmyChest);
    }

    private void SetMonsterChest(bool recivedMonsterChest)
    {
        // The chest shows as unlocked if it was earned this round or is already held.
        bool monsterBought = recivedMonsterChest || PlayerMetaStateClientManager.HasMonsterChest;
        _monsterChestImage.color = !monsterBought ? ColorValuesUtil._LockedColor : ColorValuesUtil._defaultColor;
        _monsterLock.gameObject.SetActive(!monsterBought);

        // A countdown replaces the message text while it runs; on completion SetMonsterChest runs
        // again and re-evaluates the chest.
        if (_storedRoundOverPlayerResult.NextMonsterChest > 0 && !PlayerMetaStateClientManager.HasMonsterChest)
        {
            MonsterChestTimer = new Timer(_storedRoundOverPlayerResult.NextMonsterChest, OnMonsterChestTimerTick, true, OnMonsterChestTimerCompleted);
        }
        else
        {
            _monsterChestMessageText.text = !monsterBought ? MONSTER_CHEST_NOT_AVAILABLE : MONSTER_CHEST_AVAILBLE;
        }
    }

    private void SetArmyChest(ChestType receivedArmyChest)
    {
        // ChestType.None clears the sprite and hides the container; any other type loads its chest
        // sprite.
        if (receivedArmyChest == ChestType.None)
        {
            _armyChestImage.sprite = null;
            _armyChestContainer.SetActive(false);
        }
        else
        {
            _armyChestImage.sprite = SpriteManager.instance.GetChestImage(receivedArmyChest);
            _armyChestContainer.SetActive(true);
        }
    }

    private void SetCrownChest(int numberOfCrownPoints, bool receivedCrownChest, bool prograssbarDelay = false)
    {
        // Without a countdown, the text shows points over the server's maximum, e.g. "3/10".
        if (_storedRoundOverPlayerResult.NextCrownChest > 0 && !PlayerMetaStateClientManager.HasStarChest)
        {
            CrownChestTimer = new Timer(_storedRoundOverPlayerResult.NextCrownChest, OnCrownChestTimerTick, true, OnCrownChestTimerCompleted);
        }
        else
        {
            _crownChestProgressText.text = string.Format("{0}/{1}", numberOfCrownPoints, MetaServerWrapper.LoginResponse.ClientVariables.CrownChestMaxPoints);
        }

        // Unlocked when received this round or when the points reach the client-side maximum.
        bool chestUnlocked = receivedCrownChest || numberOfCrownPoints >= PlayerMetaStateClientManager.CrownChestMaxPoints;
        _crownChestImage.color = !chestUnlocked ? ColorValuesUtil._LockedColor : ColorValuesUtil._defaultColor;

        StartCoroutine(SetCrownChestProgressbar(numberOfCrownPoints, prograssbarDelay));
    }

    private void UpdateCrownChest()
    {
        // Adds this round's crown points to the stored total, capped at the maximum: 8 + 4 with a
        // maximum of 10 gives 10. The capped value is written back, so each call adds the round's
        // points again.
        var newCrownChestPoints = PlayerMetaStateClientManager.CrownChestPoints + _storedRoundOverPlayerResult.CrownPoints;
        int maxCrownChestPoints = Mathf.Min(newCrownChestPoints, MetaServerWrapper.LoginResponse.ClientVariables.CrownChestMaxPoints);
        // Passes true so the progress bars fill one at a time.
        SetCrownChest(maxCrownChestPoints, _storedRoundOverPlayerResult.ReceivedCrownChest, true);
        PlayerMetaStateClientManager.UpdateCrownChestData(maxCrownChestPoints, 0);
    }

    private IEnumerator SetCrownChestProgressbar(int numberOfCrownPoints, bool prograssbarDelay)
    {
        for (int progressbarIndex = 0; progressbarIndex < _crownChestProgressionBars.Length; progressbarIndex++)
        {
            // Bar i is shown when the points exceed i, so 3 points lights bars 0 to 2 and hides
            // the rest.
            bool setState = numberOfCrownPoints > progressbarIndex;

            _crownChestProgressionBars[progressbarIndex].gameObject.SetActive(setState);
            if (prograssbarDelay)
                yield return new WaitForSeconds(DELAY_AFTER_PROGRESSBAR_UPDATE);
        }
    }

    private void OnMonsterChestTimerTick(int remainingTime)
    {
        OnChestTimerTick(remainingTime, _monsterChestMessageText);
    }

    private void OnCrownChestTimerTick(int remainingTime)
    {
        OnChestTimerTick(remainingTime, _crownChestProgressText);
    }

    /// <summary>
    /// Formats the remaining seconds and prefixes "Next In:" for either chest's text.
    /// </summary>
    private void OnChestTimerTick(int remainingTime, TextMeshProUGUI text)
    {
        TimeSpan timeSpan = TimeSpanUtil.AsTimeSpanFromSeconds(remainingTime);
        string message = TimeSpanUtil.GetLetterFormattedTime(timeSpan);
        string newText = string.Format("{0} {1}", "Next In:", message);
        text.text = newText;
    }

    /// <summary>
    /// Re-runs SetCrownChest with the client's current points once the countdown ends.
    /// </summary>
    private void OnCrownChestTimerCompleted()
    {
        SetCrownChest(PlayerMetaStateClientManager.CrownChestPoints, _storedRoundOverPlayerResult.ReceivedCrownChest, true);
    }

    private void OnMonsterChestTimerCompleted()
    {
        SetMonsterChest(_storedRoundOverPlayerResult.ReceivedMonsterChest);
    }

    /// <summary>
    /// Zero prints a bare "0" so the positive format never produces "+0".
    /// </summary>
    private void SetText(int value, TextMeshProUGUI text, string format)
    {
        if (value == 0)
        {
            text.text = "0";
            return;
        }

        text.text = string.Format(format, value);
    }

    private void UpdateTopBarData()
    {
        // Rank and arena are captured now because the completion callback runs after the rank
        // animation.
        var newRank = _storedRoundOverPlayerResult.TotalRankPoints;
        var arena = _storedRoundOverPlayerResult.Arena;

        // Cash and gems tween over 2 seconds from the amounts the top bar last showed to the
        // result totals.
        MonoSingleton<MetaTopBarUIManager>.instance.BalanceUi.CurrencyAmountText.RunText(
            _storedRoundOverPlayerResult.Cash,
            CURRENCY_TWEEN_TIME,
            MonoSingleton<MetaTopBarUIManager>.instance.BalanceUi.LastCashAmount,
            format: "N0");

        MonoSingleton<MetaTopBarUIManager>.instance.BalanceUi.PremiumCurrencyAmountText.RunText(
            _storedRoundOverPlayerResult.Gems,
            CURRENCY_TWEEN_TIME,
            MonoSingleton<MetaTopBarUIManager>.instance.BalanceUi.LastPremiumCurrency,
            format: "N0");

        // Read before the possible overwrite below, so the request carries both the old and the
        // new previous-arena maximum.
        var newPrevRank = PlayerMetaStateClientManager.PrevMaxRankPoints;
        // When the result's maximum exceeds the stored one, the stored maximum becomes the new
        // previous maximum.
        bool hasRankGreaterThanMax = PlayerMetaStateClientManager.MaxRankPoints < _storedRoundOverPlayerResult.MaxRankPoints;

        if (hasRankGreaterThanMax)
        {
            PlayerMetaStateClientManager.PrevMaxRankPoints = PlayerMetaStateClientManager.MaxRankPoints;
        }

        var data = new RankBarAnimationRequest()
        {
            AnimationDiration = RANK_UPDATE_ANIMATION_TIME,
            CurrentPrevArenaMax = newPrevRank,
            NewPrevArenaMax = PlayerMetaStateClientManager.PrevMaxRankPoints,
            CurrentRank = PlayerMetaStateClientManager.PlayerRank,
            NewRank = newRank,
            CurrentArenaMax = PlayerMetaStateClientManager.MaxRankPoints,
            NewArenaMax = _storedRoundOverPlayerResult.MaxRankPoints
        };

        // If SetRankAnimated throws, the player data is still written immediately; otherwise it is
        // written when the animation completes.
        try
        {
            MonoSingleton<MetaTopBarUIManager>.instance.BalanceUi.SetRankAnimated(data, () =>
            {
                UpdatePlayerData(_storedRoundOverPlayerResult.Cash, _storedRoundOverPlayerResult.Gems, newRank, arena, PlayerMetaStateClientManager.PrevMaxRankPoints, _storedRoundOverPlayerResult.MaxRankPoints);
            });
        }
        catch
        {
            UpdatePlayerData(_storedRoundOverPlayerResult.Cash, _storedRoundOverPlayerResult.Gems, newRank, arena, PlayerMetaStateClientManager.PrevMaxRankPoints, _storedRoundOverPlayerResult.MaxRankPoints);
        }
    }

    private void UpdatePlayerData(
        int cash,
        int gems,
        int rankPoints,
        int arena,
        int prevRankPoints,
        int currentArenaRankMax)
    {
        var playerData = new PlayerData()
        {
            Arena = arena,
            Cash = cash,
            Gems = gems,
            Rank = rankPoints,
        };

        // Rank state is updated first, then the cash, gems, rank and arena snapshot replaces the
        // client's player data.
        PlayerMetaStateClientManager.UpdatePlayerRank(prevRankPoints, rankPoints, currentArenaRankMax, arena);
        PlayerMetaStateClientManager.ClientInstance.UpdatePlayerData(playerData);

    }

    #endregion
}
