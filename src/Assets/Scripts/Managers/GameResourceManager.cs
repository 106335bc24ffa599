/*
 * Holds one static, read-only ResourceManager for each kind of game asset, each keyed by its own
 * enum type and given a path string. Gameplay objects and their visual models are kept in separate
 * managers, and several model managers share the "LevelDesign" path while differing in value type.
 * All fields are built by their initializers; Init has an empty body and does no work itself.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.Types;
using Assets.Scripts.UI.MiniMap;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using UnityEngine;

namespace Assets.Scripts.Managers
{
  public static class GameResourceManager
  {
    /// <summary>
    /// Abilities have three managers over the same AbilityType key: the ability itself, its model,
    /// and a high-poly model, each with its own path.
    /// </summary>
    public static readonly ResourceManager<AbilityType, BaseAbility> AbilityResourceManager = new ResourceManager<AbilityType, BaseAbility>("Abilities");
    public static readonly ResourceManager<AbilityType, BaseAbilityModel> AbilityModelResourceManager = new ResourceManager<AbilityType, BaseAbilityModel>("AbilityModels");
    public static readonly ResourceManager<AbilityType, BaseAbilityModel> HighPolyAbilityModelResourceManager = new ResourceManager<AbilityType, BaseAbilityModel>("HighPolyAbilityModels");

    /// <summary>
    /// Units follow the same pattern as abilities: logic, model and high-poly model, all keyed by
    /// UnitType.
    /// </summary>
    public static readonly ResourceManager<UnitType, BaseUnit> UnitResourceManager = new ResourceManager<UnitType, BaseUnit>("Units");
    public static readonly ResourceManager<UnitType, BaseUnitModel> UnitModelResourceManager = new ResourceManager<UnitType, BaseUnitModel>("UnitModels");
    public static readonly ResourceManager<UnitType, BaseUnitModel> HighPolyUnitModelResourceManager = new ResourceManager<UnitType, BaseUnitModel>("HighPolyUnitModels");

    /// <summary>
    /// Cells, city props and buildings each pair a logic manager with a model manager, and all
    /// three model managers use "LevelDesign".
    /// </summary>
    public static readonly ResourceManager<CellType, Cell> CellsResourceManager = new ResourceManager<CellType, Cell>("Cells");
    public static readonly ResourceManager<CellType, CellModel> CellModelsResourceManager = new ResourceManager<CellType, CellModel>("LevelDesign");

    public static readonly ResourceManager<CityPropType, CityProp> CityPropsResourceManager = new ResourceManager<CityPropType, CityProp>("Props");
    public static readonly ResourceManager<CityPropType, CityPropModel> CityPropModelsResourceManager = new ResourceManager<CityPropType, CityPropModel>("LevelDesign");

    public static readonly ResourceManager<BuildingType, Building> BuildingResourceManager = new ResourceManager<BuildingType, Building>("Buildings");
    public static readonly ResourceManager<BuildingType, BuildingModel> BuildingModelsResourceManager = new ResourceManager<BuildingType, BuildingModel>("LevelDesign");

    /// <summary>
    /// Bounds props have only a model manager and no logic counterpart.
    /// </summary>
    public static readonly ResourceManager<BoundsPropType, BoundsPropModel> BoundsPropModelsResourceManager = new ResourceManager<BoundsPropType, BoundsPropModel>("LevelDesign");

    public static readonly ResourceManager<MiniMapUnitType, MiniMapBaseIndicator> MiniMapIndicatorsResourceManager = new ResourceManager<MiniMapUnitType, MiniMapBaseIndicator>("UI/MiniMap");

    public static readonly ResourceManager<SpawnableType, BaseSpawnable> SpawnablesResourceManager = new ResourceManager<SpawnableType, BaseSpawnable>("Spawnables");

    /// <summary>
    /// Rifts pair a model manager on "LevelDesign" with a logic manager on "Rifts".
    /// </summary>
    public static readonly ResourceManager<RiftType, RiftModel> RiftModelsResourceManager = new ResourceManager<RiftType, RiftModel>("LevelDesign");
    public static readonly ResourceManager<RiftType, Rift> RiftResourceManager = new ResourceManager<RiftType, Rift>("Rifts");

    /// <summary>
    /// The empty body leaves all setup to the static field initializers above.
    /// </summary>
    public static void Init() {}
  }
}
