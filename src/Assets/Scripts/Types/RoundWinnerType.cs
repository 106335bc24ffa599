namespace Assets.Scripts.Types
{
    /// <summary>
    /// Side that won the round.
    /// </summary>
    public enum RoundWinnerType
    {
        Army,
        Monster
    }
}
