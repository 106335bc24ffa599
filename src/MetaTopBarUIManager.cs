using System;
using Analytics.Events.Objects;
using Assets.Scripts.UI.MetaTopBar;
using Cobra.Scripts.UI.Store;
using UnityEngine;

/// <summary>
/// The lobby's top bar: moves between the meta screens and tells the screens through ChangeInMetaScreen; holds the
/// balance bar, the unit selection and the countdown to the next round.
/// </summary>
public class MetaTopBarUIManager : MonoSingleton<MetaTopBarUIManager>
{
    [SerializeField]
    private BalanceUI _balanceUi;
    [SerializeField]
    private TimerText _timerText;
    [SerializeField]
    private GameObject _unitSelection;

    /// <summary>
    /// Raised with the new screen, what led to it and the data the navigation carries.
    /// </summary>
    public event Action<MetaScreenType, TriggeredByData, ScreenNavigationData> ChangeInMetaScreen;

    /// <summary>
    /// Raised instead of a screen change when the store is asked for while it is already shown.
    /// </summary>
    public event Action<StoreItemType> ScrollToShopRequested;

    public MetaScreenType CurrentMetaScreenType { get; private set; }

    public BalanceUI BalanceUi { get { return _balanceUi; } }

    /// <summary>
    /// Switches to the screen; asking for the current screen changes nothing, except that store navigation data
    /// scrolls the shown store to its item type.
    /// </summary>
    public void SetMetaScreenType(MetaScreenType metaScreenType, TriggeredByData triggeredByData = null, ScreenNavigationData navigationData = null)
    {
        if (metaScreenType == CurrentMetaScreenType)
        {
            var storeNavigationData = navigationData as BaseOpenStoreNavigationData;
            if (storeNavigationData != null)
            {
                ScrollToShopRequested.SafeInvoke(storeNavigationData.StoreTypeToOpen);
            }
            return;
        }

        CurrentMetaScreenType = metaScreenType;
        ChangeInMetaScreen.SafeInvoke(metaScreenType, triggeredByData, navigationData);
    }

    public void SetUnitSelection(bool isVisible)
    {
        _unitSelection.SetActive(isVisible);
    }

    public void SetTimerTextVisibility(bool isVisible)
    {
        _timerText.gameObject.SetActive(isVisible);
    }

    /// <summary>
    /// Counts down the time left before the match starts, shown whenever the timer is visible.
    /// </summary>
    public void SavePreGameTime(float preGameDuration)
    {
        _timerText.StartCountdown(preGameDuration);
    }

    public void DisplayNextRoundTimer(float timeToNextRound)
    {
        SetTimerTextVisibility(true);
        _timerText.StartCountdown(timeToNextRound);
    }

    public void StopNextRoundTimer()
    {
        _timerText.StopCountdown();
        SetTimerTextVisibility(false);
    }
}
