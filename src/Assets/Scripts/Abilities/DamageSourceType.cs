namespace Assets.Scripts.Abilities
{
    /// <summary>
    /// Monster damage sources, each valued as the layer mask it damages: what the bots' monster
    /// attacks target (army, air units, vehicles, traps, portals, defense point, shields and
    /// barricades).
    /// </summary>
    public enum DamageSourceType
    {
        MonsterSmash = 642851328,
        MonsterBurrow = 642851328
    }
}
