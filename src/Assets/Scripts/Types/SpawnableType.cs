namespace Assets.Scripts.Types
{
    /// <summary>
    /// Prefab keys of spawnable objects under the resources folder.
    /// </summary>
    public enum SpawnableType
    {
        MonsterWall,
        AutoTurret,
        EnergyPylon,
        EnergyShield,
        SmokeBomb
    }
}
