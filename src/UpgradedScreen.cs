/*
 * Plays an animated result screen after an ability upgrade. Show fills the texts, sprites and
 * attribute placeholders from the pre-upgrade data, shows the level one higher, and fires the show
 * trigger. RunProgressBarUpdatedNumber and ShowAttributes are separate public steps. The first
 * counts the progress text and slider down to the leftover amount against the new requirement read
 * from player state. The second reveals the attribute placeholders one at a time. Show must run
 * before Hide or RunProgressBarUpdatedNumber, which use the animator it caches and the fields
 * Setup stores.
 */
using System;
using System.Collections;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Assets.Scripts.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class UpgradedScreen : MonoSingleton<UpgradedScreen>
{
    /// <summary>
    /// Seconds waited after each placeholder in ShowAttributesWithDelay, whether that placeholder
    /// was shown or not.
    /// </summary>
    private const float DELAY_BETWEEN_ATTRIBUTES = 0.5f;

    /// <summary>
    /// Duration in seconds of both progress tweens in RunProgressBarUpdatedNumber.
    /// </summary>
    private const float RUNNING_NUMBER_SPEED = 0.5f;

    public event Action ScreenClosed;

    /// <summary>
    /// Denominator for the int SetProgressBarText; it starts as the old requirement and is replaced
    /// by the new one in RunProgressBarUpdatedNumber.
    /// </summary>
    private int _upgradeProgressMax;

    private int _upgradeProgressCurrent;

    /// <summary>
    /// Progress left after paying for the upgrade, current minus the old requirement, for example
    /// 22 - 20 = 2; it is the end value of the count tween.
    /// </summary>
    private int _upgradeProgressBarAfterUpgrade;

    /// <summary>
    /// How many placeholders the attribute binder filled; ShowAttributesWithDelay activates only
    /// that many.
    /// </summary>
    private int _numberOfAttributes;

    [SerializeField]
    private Image _abilityImage;

    [SerializeField]
    private Image _abilityImageOutlineLeft;

    [SerializeField]
    private Image _abilityImageOutlineRight;

    [SerializeField]
    private Image _abilityFrameRightImage;

    [SerializeField]
    private Image _abilityFrameLeftImage;

    [SerializeField]
    private Image _abilityFrameBackground;

    [SerializeField]
    private ArmoryAbilityAttribute[] _armoryAbilityAttributesPlaceHolder;

    [SerializeField]
    private TextMeshProUGUI _abilityName;

    [SerializeField]
    private TextMeshProUGUI _abilityLevel;

    [SerializeField]
    private TextMeshProUGUI _progressBarText;

    [SerializeField]
    private GameObject _screenContainer;

    [SerializeField]
    private Slider _progressSlider;

    private Animator _animator;

    private AbilityType _abilityType;

    public void Show(UpgradeAbilityData upgradeAbilityData)
    {
        // Starts the slider full, so the later tween runs from full down to the leftover share.
        _progressSlider.value = _progressSlider.maxValue;

        // Cached lazily here, and RequireComponent keeps the Animator present; Hide and
        // RunProgressBarUpdatedNumber use this field without a null check.
        if (_animator == null)
        {
            _animator = GetComponent<Animator>();
        }

        Setup(upgradeAbilityData);
        _animator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ShowUpgradedScreen);
    }

    public void Hide()
    {
        // Raised before the placeholders are reset and hidden.
        ActionExtensions.SafeInvoke(ScreenClosed, true);

        for (int index = 0; index < _armoryAbilityAttributesPlaceHolder.Length; index++)
        {
            _armoryAbilityAttributesPlaceHolder[index].Reset();
            _armoryAbilityAttributesPlaceHolder[index].gameObject.SetActive(false);
        }

        _animator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.HideUpgradedScreen);
    }

    private void Setup(UpgradeAbilityData upgradeAbilityData)
    {
        SetAttributes(upgradeAbilityData.AbilityType);
        SetAbilityImageRarityFrame(upgradeAbilityData.AbilityType);
        SetAbilityImage(upgradeAbilityData.AbilityType);
        SetAbilityName(upgradeAbilityData.AbilityType);
        // The screen shows the level after the upgrade, so AbilityLevel 3 displays "Level 4",
        // while the progress text keeps the pre-upgrade "22/20".
        SetAbilityLevelText(upgradeAbilityData.AbilityLevel + 1);
        SetAbilityImageFrameBackground(upgradeAbilityData.AbilityType);
        SetProgressBarText((float) upgradeAbilityData.UpgradeProgressCurrent, (float) upgradeAbilityData.UpgradeProgressMax);

        _upgradeProgressCurrent = upgradeAbilityData.UpgradeProgressCurrent;
        _upgradeProgressBarAfterUpgrade = upgradeAbilityData.UpgradeProgressCurrent - upgradeAbilityData.UpgradeProgressMax;
        _upgradeProgressMax = upgradeAbilityData.UpgradeProgressMax;
        _abilityType = upgradeAbilityData.AbilityType;
    }

    private void SetAbilityImage(AbilityType abilityType)
    {
        _abilityImage.sprite = SpriteManager.instance.GetAbilityImage(abilityType);
    }

    private void SetAbilityImageRarityFrame(AbilityType abilityType)
    {
        Sprite sprite = SpriteManager.instance.GetAbilityImageOutlineImage(abilityType);
        _abilityImageOutlineLeft.sprite = sprite;
        _abilityFrameRightImage.sprite = sprite;
    }

    private void SetAbilityImageFrameBackground(AbilityType abilityType)
    {
        _abilityFrameBackground.sprite = SpriteManager.instance.GetAbilityTypeBackgroundImage(abilityType);
    }

    private void SetProgressBarText(float upgradeProgressCurrent, float upgradeProgressMax)
    {
        _progressBarText.text = string.Format("{0}/{1}", upgradeProgressCurrent, upgradeProgressMax);
    }

    private void SetAbilityLevelText(int level)
    {
        _abilityLevel.text = string.Format("Level {0}", level);
    }

    private void SetAbilityName(AbilityType abilityType)
    {
        _abilityName.text = DisplayNameManager.instance.GetAbilityName(abilityType);
    }

    private void SetAttributes(AbilityType abilityType)
    {
        ArmoryAbilityAttributesSetter abilityAttributesSetter = new ArmoryAbilityAttributesSetter();
        abilityAttributesSetter.Bind(abilityType, _armoryAbilityAttributesPlaceHolder, true, false);
        _numberOfAttributes = abilityAttributesSetter.NumberOfAttributes;
    }

    /// <summary>
    /// Reads the next level's requirement from the current player state. For example, 2 left over
    /// against a new requirement of 20 is 0.1, which on a slider with max 1 gives 0.1.
    /// </summary>
    public void RunProgressBarUpdatedNumber()
    {
        // The requirement comes from current player state rather than from the data passed to
        // Show.
        ArmoryItemData ability = PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(_abilityType);
        // Setting the max first makes the int text callback show the new denominator while the
        // count runs, ending at "2/20" for a leftover of 2 and a requirement of 20.
        _upgradeProgressMax = ability.UpgradeData.Amount;
        float upgradeAmountPercentage = _upgradeProgressBarAfterUpgrade / (float) ability.UpgradeData.Amount;

        // Only a leftover below one full requirement fires the colour trigger; a leftover of 25
        // against 20 gives 1.25 and skips it.
        if (upgradeAmountPercentage < 1f)
        {
            _animator.SetTrigger("ChangeProgressBarColorToBlue");
        }

        float sliderValueAfterUpgrading = upgradeAmountPercentage * _progressSlider.maxValue;
        // Counts the text from the pre-upgrade amount down to the leftover, for example 22 to 2,
        // over 0.5 s; the int overload of SetProgressBarText receives each step.
        StartCoroutine(FastTween.Tween(_upgradeProgressCurrent, _upgradeProgressBarAfterUpgrade, RUNNING_NUMBER_SPEED, new Action<int>(SetProgressBarText), TweenEases.EaseType.linear, null));
        // Runs alongside the count, taking the slider from full to the leftover share of its
        // maxValue; a share above 1 gives a target past maxValue, which the Slider clamps.
        StartCoroutine(FastTween.Tween(_progressSlider.maxValue, sliderValueAfterUpgrading, RUNNING_NUMBER_SPEED, new Action<float>(SetSliderValue), TweenEases.EaseType.linear, null));
    }

    private void SetProgressBarText(int upgradeProgressCurrent)
    {
        _progressBarText.text = string.Format("{0}/{1}", upgradeProgressCurrent, _upgradeProgressMax);
    }

    private void SetSliderValue(float value)
    {
        _progressSlider.value = value;
    }

    public void ShowAttributes()
    {
        StartCoroutine(ShowAttributesWithDelay());
    }

    private IEnumerator ShowAttributesWithDelay()
    {
        // Every placeholder costs one delay, shown or not: with 3 attributes on 5 placeholders the
        // third appears at 1.0 s, but the coroutine runs for 2.5 s.
        for (int i = 0; i < _armoryAbilityAttributesPlaceHolder.Length; i++)
        {
            _armoryAbilityAttributesPlaceHolder[i].gameObject.SetActive(i < _numberOfAttributes);
            yield return new WaitForSeconds(DELAY_BETWEEN_ATTRIBUTES);
        }
    }

    protected override void InternalInit()
    {
    }

    protected override void InternalOnDestroy()
    {
    }
}
