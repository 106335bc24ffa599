namespace Assets.Scripts.Types
{
    /// <summary>
    /// Ability and armory item ids. None (0) is an empty slot. The names travel to the meta server
    /// (ToString as item ids, dictionary keys in its replies), the numbers travel as Int32 between
    /// game server and clients.
    /// </summary>
    public enum AbilityType
    {
        None = 0,
        Empty,
        Bite,
        PersonalShield,
        Minigun,
        LaserBeam,
        Stimpack,
        AutoTurret,
        RocketLauncher,
        Jetpack,
        PlasmaBlaster,
        PersonalShieldArea,
        EnergyPylon,
        Flamethrower,
        Dash,
        EnergyShield,
        Boost,
        RocketBarrage,
        JetNuke,
        FlakCannon,
        Jump,
        ArtilleryCannon,
        AreaStun,
        ArtillerySmokeBomb,
        MonsterSwipe,
        MonsterSmash,
        MonsterBlastWave,
        MonsterBurrow,
        Crawlball,
        GatlingGun,
        HumveeGun,
        Grenade,
        CarpetBomb
    }
}
