/*
 * Keys for mini map indicator prefabs; values follow declaration order from zero, so inserting a
 * member shifts later ones.
 */
namespace Assets.Scripts.Types
{
    /// <summary>
    /// Mini map indicator prefab keys.
    /// </summary>
    public enum MiniMapUnitType
    {
        Army,
        Barricade,
        CapturePoint,
        DefensePoint,
        Enemy,
        Friend,
        GatlingGun,
        HealthBuilding,
        MiniMonster,
        Monster,
        Player,
        PlayerCrosshair,
        SpawnArea
    }
}
