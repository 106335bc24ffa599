namespace Assets.Scripts.Types
{
    /// <summary>
    /// Level design layer that a cell or terrain piece belongs to.
    /// </summary>
    public enum LayerType
    {
        Buildings,
        Terrain,
        Unrestricted
    }
}
