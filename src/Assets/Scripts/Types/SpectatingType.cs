namespace Assets.Scripts.Types
{
    /// <summary>
    /// What a dead player spectates.
    /// </summary>
    public enum SpectatingType
    {
        Army,
        Monster,
        DefensePoint
    }
}
