namespace Assets.Scripts.Units
{
    /// <summary>
    /// Every playable and tutorial unit. The values run contiguously from 0: DynamicAbilityMetadataManager
    /// walks them as (UnitType)i, and they go on the wire as short and Int32.
    /// </summary>
    public enum UnitType
    {
        Soldier = 0,
        RpgSoldier,
        Medic,
        Engineer,
        Helicopter,
        JetFighter,
        Mech,
        Artillery,
        Humvee,
        HumveeGunner,
        GatlingTurretGunner,
        DummySoldier,
        DummyHelicopter,
        DummyMonster,
        Bruiser,
        Crawler,
        BugMinion,
        Aztec
    }
}
