namespace Assets.Scripts.Tutorial.Popups
{
    /// <summary>
    /// The gesture the tutorial's hand pointer shows.
    /// </summary>
    public enum HandpointerAnimationType
    {
        Click,
        ClickAndHold,
        SwipeLeft,
        SwipeRight
    }
}
