namespace Assets.Scripts.Types
{
    /// <summary>
    /// State shown by a daily chest button.
    /// </summary>
    public enum DailyChestStateType
    {
        Available,
        NeedMorePoints,
        TimerRefresh
    }
}
