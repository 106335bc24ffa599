/*
 * Shows an upgrade-cost popup for an ability, filled from UpgradeAbilityData, and reports the
 * player's choice through events and a success callback. Awake keeps the first instance as
 * Instance and destroys later copies, and Show writes the texts, slider and icon through Instance.
 * Upgrade runs the stored callback and raises UpgradeConfirmed before hiding. Close hides and
 * raises PopupClosed, while Hide alone raises nothing.
 */
using System;
using Assets.Scripts.Lobby.Armory;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeAbilityPopup : MonoBehaviour
{
    public event Action PopupOpened;

    public event Action PopupClosed;

    public event Action UpgradeConfirmed;

    [SerializeField]
    private TextMeshProUGUI _upgradeCostText;

    [SerializeField]
    private TextMeshProUGUI _abilityName;

    [SerializeField]
    private TextMeshProUGUI _upgradeProgressBarText;

    [SerializeField]
    private Slider _upgradeProgressBar;

    [SerializeField]
    private TextMeshProUGUI _abilityLevel;

    [SerializeField]
    private Image _abilityIcon;

    private Action _callback;

    private UpgradeAbilityData _upgradeAbilityData;

    public static UpgradeAbilityPopup Instance { get; private set; }

    public void Show(UpgradeAbilityData upgradeAbilityData, Action successCallback)
    {
        _upgradeAbilityData = upgradeAbilityData;

        Instance._upgradeCostText.text = upgradeAbilityData.UpgradeCost.ToString();
        Instance._abilityName.text = DisplayNameManager.instance.GetAbilityName(upgradeAbilityData.AbilityType);
        Instance._abilityLevel.text = string.Format("Level {0}", upgradeAbilityData.AbilityLevel);

        Instance._upgradeProgressBar.maxValue = upgradeAbilityData.UpgradeProgressMax;
        // The slider value is capped at the maximum while the text shows the raw numbers, so 25 of
        // 20 fills the bar and reads "25/20".
        Instance._upgradeProgressBar.value = Mathf.Min(upgradeAbilityData.UpgradeProgressCurrent, upgradeAbilityData.UpgradeProgressMax);
        Instance._upgradeProgressBarText.text = string.Format("{0}/{1}", upgradeAbilityData.UpgradeProgressCurrent, upgradeAbilityData.UpgradeProgressMax);

        Instance._abilityIcon.sprite = upgradeAbilityData.AbilityIcon;
        // Replaced on every Show, so Upgrade runs only the latest caller's callback.
        Instance._callback = successCallback;
        Instance.gameObject.SetActive(true);

        ActionExtensions.SafeInvoke(PopupOpened, true);
    }

    public void Hide()
    {
        Instance.gameObject.SetActive(false);
    }

    public void Close()
    {
        Hide();

        ActionExtensions.SafeInvoke(PopupClosed, true);
    }

    /// <summary>
    /// The callback runs before UpgradeConfirmed, and this path does not raise PopupClosed.
    /// </summary>
    public void Upgrade()
    {
        ActionExtensions.SafeInvoke(_callback, true);

        ActionExtensions.SafeInvoke(UpgradeConfirmed, true);

        Hide();
    }

    private void Awake()
    {
        // A second copy destroys its own GameObject and returns before touching Instance or
        // hiding.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // Starts hidden until Show is called.
        Hide();
    }

    private void OnDestroy()
    {
        PopupOpened = null;
        PopupClosed = null;
        UpgradeConfirmed = null;
        _callback = null;
    }
}
