/// <summary>
/// Level cell kinds with gaps in numbering, since explicit values 3, 7 and 11 restart the count,
/// taking Portal at 11 up to CapturePoint16 at 26.
/// </summary>
public enum CellType
{
    Building,
    Defense,
    BonusScore = 3,
    BonusHealth,
    Rift,
    GatlingTurret = 7,
    Portal = 11,
    MissileTurret,
    MachineGunTurret,
    CityProp,
    PedestrianCrossing,
    BoundaryLine,
    DottedBoundaryLine,
    BoundsProp,
    Wall,
    MonsterSpawnPoint,
    ArmySpawnArea,
    ObjectivePoint,
    /// <summary>
    /// The digits in these names are not their values, which run from 23 to 26.
    /// </summary>
    CapturePoint10,
    CapturePoint20,
    CapturePoint14,
    CapturePoint16
}
