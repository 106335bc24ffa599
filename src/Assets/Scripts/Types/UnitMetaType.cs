namespace Assets.Scripts.Types
{
    /// <summary>
    /// Side of a unit. Army = 0 and Monster = 1 are fixed: the armory casts 0/1 to them. The others key
    /// backgrounds and lag-compensation filters only.
    /// </summary>
    public enum UnitMetaType
    {
        Army = 0,
        Monster = 1,
        Human,
        Orc,
        Troll,
        HeroAndMerc,
        MonsterForceMeta
    }
}
