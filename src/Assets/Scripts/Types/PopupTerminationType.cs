namespace Assets.Scripts.Types
{
    /// <summary>
    /// How a popup was closed; reported by name to analytics.
    /// </summary>
    public enum PopupTerminationType
    {
        ConfirmClicked,
        CloseClicked,
        BackgroundClicked,
        ForcefullyClosed,
        Timeout
    }
}
