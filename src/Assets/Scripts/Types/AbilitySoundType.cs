namespace Assets.Scripts.Types
{
    /// <summary>
    /// Kind of ability sound to play.
    /// </summary>
    public enum AbilitySoundType
    {
        OneShot,
        StartLoop,
        EndLoop
    }
}
