namespace Assets.Scripts.Types
{
    /// <summary>
    /// Playable monsters; GetAsUnitType maps each to its UnitType.
    /// </summary>
    public enum MonsterType
    {
        Bruiser,
        Crawler
    }
}
