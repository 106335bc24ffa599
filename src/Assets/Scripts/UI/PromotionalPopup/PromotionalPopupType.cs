namespace Assets.Scripts.UI.PromotionalPopup
{
    /// <summary>
    /// What confirming a promotional popup does.
    /// </summary>
    public enum PromotionalPopupType
    {
        DirectIap,
        ExternalRedirect,
        InGameRedirect,
        NoAction
    }
}
