namespace Assets.Scripts.Types
{
    /// <summary>
    /// What a tap beyond an ability's range does.
    /// </summary>
    public enum OutOfRangeTapResolveType
    {
        SelectedNearestTarget
    }
}
