// The city: under Segments/ one segment per difficulty the rounds ask for, each a monster block (monster spawn
// points, a portal), city blocks (buildings, capture points, a rift) and an army block (army spawn area, the
// defense point, a gatling turret to mount); the Cells/, Buildings/, Rifts/ prefabs they pull. Art is blank.
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Data;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.Types;
using Assets.Scripts.UI;
using Assets.Scripts.UnitSpawn;
using Assets.Scripts.Units.Network;
using Assets.Scripts.World;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    internal static partial class GamePrefabs
    {
        /// <summary>
        /// Builds the city's cell, building, rift and UI prefabs, then the level data that places
        /// them, and registers all of it as resources. Cell makes a cell prefab, adds the Cell
        /// component with its type and then the extra components asked for. RegisterCity fills
        /// those components' fields with sizes, layers, life and child objects, then calls Segment
        /// for difficulties 1 to 3. Segment lays out a monster, a city and an army block from
        /// CellData made by CellAt and BlockData made by Block. It registers each segment together
        /// with a minimap sprite of the same name. The CellType, BuildingType and RiftType values a
        /// segment places are ones this file builds Cells/, Buildings/ and Rifts/ prefabs for.
        /// </summary>
        private static GameObject Cell(CellType type, bool networked, params System.Type[] components)
        {
            // Networked cells go through NetworkPrefab and the others through Prefab, but both use
            // the same Cells/<type> path, e.g. Cells/Portal.
            GameObject go = networked ? NetworkPrefab("Cells/" + type) : Prefab("Cells/" + type);
            if (networked)
            {
                // Only networked cells are renamed, so the portal cell's object becomes
                // CellPortal; local cells keep whatever name Prefab gives them.
                go.name = "Cell" + type;
            }
            // Cell is added before the extra components, and its _type is the same CellType the
            // prefab path was built from.
            go.AddComponent<global::Cell>();
            Set(go.GetComponent<global::Cell>(), "_type", type);
            // Extra components are added in the order given; RegisterCity then fetches them with
            // GetComponent to fill their fields.
            foreach (System.Type component in components)
            {
                go.AddComponent(component);
            }
            return go;
        }

        private static void RegisterCity()
        {
            // Monster spawn points and the army spawn area are built without networking, and both
            // have _isResusable set to true.
            GameObject monsterSpawn = Cell(CellType.MonsterSpawnPoint, false, typeof(UnitSpawnPoint));
            Set(monsterSpawn.GetComponent<UnitSpawnPoint>(), "_unitMetaType", UnitMetaType.Monster);
            Set(monsterSpawn.GetComponent<UnitSpawnPoint>(), "_isResusable", true);

            GameObject armySpawn = Cell(CellType.ArmySpawnArea, false, typeof(BoxCollider), typeof(UnitSpawnArea));
            // The army spawn area is an 8 by 8 footprint one unit high, and its UnitSpawnArea is
            // handed this same collider through _boxCollider.
            armySpawn.GetComponent<BoxCollider>().size = new Vector3(8f, 1f, 8f);
            Set(armySpawn.GetComponent<UnitSpawnArea>(), "_unitMetaType", UnitMetaType.Army);
            Set(armySpawn.GetComponent<UnitSpawnArea>(), "_isResusable", true);
            Set(armySpawn.GetComponent<UnitSpawnArea>(), "_boxCollider", armySpawn.GetComponent<BoxCollider>());

            // The defense point is a networked cell on its own layer with 2000 life and an empty
            // world indicator renderer list; its hit and teleport-in effects are the Hit and
            // Teleport In child particle systems.
            GameObject defense = Cell(CellType.Defense, true, typeof(BoxCollider), typeof(DefensePoint));
            defense.layer = Layers.DefensePoint;
            Life(defense.GetComponent<Damageable>(), UnitMetaType.Monster, 2000f);
            Set(defense.GetComponent<DefensePoint>(), "_worldIndicatorRenderers", new Renderer[0]);
            Set(defense.GetComponent<DefensePoint>(), "_hitParticleSystem", Child(defense, "Hit", typeof(ParticleSystem)).GetComponent<ParticleSystem>());
            Set(defense.GetComponent<DefensePoint>(), "_teleportInParticleSystem", Child(defense, "Teleport In", typeof(ParticleSystem)).GetComponent<ParticleSystem>());

            // The portal is a networked, damageable cell with 300 life on the Portal layer; the
            // segment's monster block places it at x 6.
            GameObject portal = Cell(CellType.Portal, true, typeof(BoxCollider), typeof(Damageable), typeof(NetworkedDamageable), typeof(Portal));
            portal.layer = Layers.Portal;
            Life(portal.GetComponent<Damageable>(), UnitMetaType.Army, 300f);

            // One progress bar UI prefab is built here and handed to all four capture point cells
            // through _progressBarUiPrefab.
            GameObject progressBar = Prefab("UI/CapturePointProgressBar", typeof(RectTransform), typeof(CapturePointProgressBar), typeof(CanvasFollowWorldObject));
            Set(progressBar.GetComponent<CapturePointProgressBar>(), "_progressBarFillImage", Child(progressBar, "Fill", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
            Set(progressBar.GetComponent<CapturePointProgressBar>(), "_contestedVisualAnimator", Child(progressBar, "Contested", typeof(Animator)).GetComponent<Animator>());
            Set(progressBar.GetComponent<CapturePointProgressBar>(), "_canvasFollowWorldObject", progressBar.GetComponent<CanvasFollowWorldObject>());
            foreach (CellType captureType in new[] { CellType.CapturePoint10, CellType.CapturePoint14, CellType.CapturePoint16, CellType.CapturePoint20 })
            {
                GameObject capture = Cell(captureType, true, typeof(BoxCollider), typeof(CapturePoint));
                // The 6 by 2 by 6 capture box is a trigger, so units enter the capture area
                // without colliding with it; the separate Monster Blocker child is what the point
                // gets as _monsterCollider.
                capture.GetComponent<BoxCollider>().isTrigger = true;
                capture.GetComponent<BoxCollider>().size = new Vector3(6f, 2f, 6f);
                var point = capture.GetComponent<CapturePoint>();
                // The capture time is the number after the CapturePoint prefix: CapturePoint14
                // gives Substring(12) = "14", so _captureTime is 14f. A CellType added to this
                // array without digits after the prefix makes int.Parse throw.
                Set(point, "_captureTime", (float)int.Parse(captureType.ToString().Substring("CapturePoint".Length)));
                Set(point, "_monsterCollider", Child(capture, "Monster Blocker", typeof(BoxCollider)).GetComponent<BoxCollider>());
                Set(point, "_barrierContainer", Child(capture, "Barrier"));
                Set(point, "_sirensContainer", Child(capture, "Sirens"));
                Set(point, "_barrierAnimator", Child(capture, "Barrier Animator", typeof(Animator)).GetComponent<Animator>());
                Set(point, "_frameAnimator", Child(capture, "Frame Animator", typeof(Animator)).GetComponent<Animator>());
                Set(point, "_destructionEffectMainParticleSystem", Child(capture, "Destruction", typeof(ParticleSystem)).GetComponent<ParticleSystem>());
                Set(point, "_sparksLeftParticleSystem", Child(capture, "Sparks Left", typeof(ParticleSystem)).GetComponent<ParticleSystem>());
                Set(point, "_sparksRightParticleSystem", Child(capture, "Sparks Right", typeof(ParticleSystem)).GetComponent<ParticleSystem>());
                Set(point, "_cracksMaterialController", Child(capture, "Cracks", typeof(Assets.Scripts.FX.MaterialController)).GetComponent<Assets.Scripts.FX.MaterialController>());
                Set(point, "_progressBarUiPrefab", progressBar.GetComponent<CapturePointProgressBar>());
            }

            // The gatling turret cell is a networked, mountable, damageable building on the
            // Buildings layer with 400 life; its gunner unit type is GatlingTurretGunner, which
            // RegisterUnits builds on the same layer.
            GameObject turret = Cell(CellType.GatlingTurret, true, typeof(BoxCollider), typeof(Damageable), typeof(NetworkedDamageable), typeof(BaseNetworkedMountableUnit), typeof(Building), typeof(GatlingTurret));
            turret.layer = Layers.Buildings;
            Life(turret.GetComponent<Damageable>(), UnitMetaType.Army, 400f);
            Set(turret.GetComponent<BaseNetworkedMountableUnit>(), "_type", MountableUnitType.GatlingTurret);
            Set(turret.GetComponent<BaseNetworkedMountableUnit>(), "_gunnerUnitType", Assets.Scripts.Units.UnitType.GatlingTurretGunner);
            // The firing point is a child of the barrel, and the barrel a child of the base
            // turret, so turning either transform also moves the firing point.
            GameObject baseTurret = Child(turret, "Base Turret");
            GameObject barrel = Child(baseTurret, "Barrel");
            Set(turret.GetComponent<GatlingTurret>(), "_baseTurret", baseTurret.transform);
            Set(turret.GetComponent<GatlingTurret>(), "_barrel", barrel.transform);
            Set(turret.GetComponent<GatlingTurret>(), "_firingPointPosition", Child(barrel, "Firing Point").transform);

            // Both building types share the same 4 by 6 by 4 box and 500 life, and each has
            // _shouldRegisterBuilding set to true.
            foreach (BuildingType buildingType in new[] { BuildingType.Building1, BuildingType.Building2 })
            {
                GameObject building = Prefab("Buildings/" + buildingType, typeof(BoxCollider), typeof(Damageable), typeof(Building));
                building.layer = Layers.Buildings;
                building.GetComponent<BoxCollider>().size = new Vector3(4f, 6f, 4f);
                Life(building.GetComponent<Damageable>(), UnitMetaType.Army, 500f);
                Set(building.GetComponent<Building>(), "_type", buildingType);
                Set(building.GetComponent<Building>(), "_shouldRegisterBuilding", true);
                // The model a client's destruction removes (blank art).
                Child(building, "Model", typeof(MeshRenderer));
            }

            // Only the Small rift is built, which is the RiftType that Segment's city block uses.
            GameObject rift = Prefab("Rifts/" + RiftType.Small, typeof(Rift));
            Set(rift.GetComponent<Rift>(), "_type", RiftType.Small);

            // Segments exist for difficulties 1, 2 and 3 only, and each call registers its own
            // Segments/Segment_N asset.
            foreach (int difficulty in new[] { 1, 2, 3 })
            {
                Segment(difficulty);
            }

            // The HUD's edge-of-screen pointer to a monster or to the defense point.
            GameObject offScreen = Prefab("UI/OutOfScreenIndicator", typeof(RectTransform), typeof(OutOfScreenIndicator));
            // The monster arrow and the defense point arrow are both children of Arrow, so turning
            // _arrowTransform points whichever of the two is shown.
            GameObject arrow = Child(offScreen, "Arrow", typeof(RectTransform));
            Set(offScreen.GetComponent<OutOfScreenIndicator>(), "_arrowTransform", arrow.transform);
            Set(offScreen.GetComponent<OutOfScreenIndicator>(), "_monsterArrow", Child(arrow, "Monster Arrow", typeof(RectTransform), typeof(Image)));
            Set(offScreen.GetComponent<OutOfScreenIndicator>(), "_defensePointArrow", Child(arrow, "Defense Point Arrow", typeof(RectTransform), typeof(Image)));
            Set(offScreen.GetComponent<OutOfScreenIndicator>(), "_defensePointIcon", Child(offScreen, "Defense Point Icon", typeof(RectTransform), typeof(Image)));
            // Each listed monster type gets one icon, a child named after the type such as
            // "Bruiser Icon"; monster types missing from this array have no icon entry.
            Set(offScreen.GetComponent<OutOfScreenIndicator>(), "_monsterIcons", new[] { Assets.Scripts.Units.UnitType.Bruiser, Assets.Scripts.Units.UnitType.Crawler }
                .Select(type => new OutOfScreenIndicator.MonsterTypeImage { MonsterType = type, MonsterImage = Child(offScreen, type + " Icon", typeof(RectTransform), typeof(Image)) }).ToArray());
        }

        /// <summary>
        /// Positions are stored as (x, z) in a Vector2. Every cell gets a uniform scale of 10 and
        /// the Single layout, and health is 0 unless a value is passed; no call in Segment passes
        /// one.
        /// </summary>
        private static CellData CellAt(CellType type, float x, float z, float health = 0f)
        {
            var cell = new CellData();
            Set(cell, "_type", type);
            Set(cell, "_localPosition", new Vector2(x, z));
            Set(cell, "_localScale", new Vector3(10f, 10f, 10f));
            Set(cell, "_health", health);
            cell.CellLayout = CellLayout.Single;
            return cell;
        }

        /// <summary>
        /// The asset name and the Name field both take the given name. Every block is 300 by 300
        /// with no terrain data and holds exactly the cells passed in.
        /// </summary>
        private static BlockData Block(string name, BlockData.BlockType type, params CellData[] cells)
        {
            var block = ScriptableObject.CreateInstance<BlockData>();
            block.name = name;
            block.Name = name;
            block.Type = type;
            block.Width = 300;
            block.Depth = 300;
            block.CellDataArray = cells;
            block.TerrainDataArray = new CobraTerrainData[0];
            return block;
        }

        /// <summary>A segment of the given difficulty: monsters start on the left, the army defends the right.</summary>
        private static void Segment(int difficulty)
        {
            // Worked example: difficulty 2 gives Segment_2, whose city block, City Block 2, holds
            // a CapturePoint14 at the origin; only difficulty 1 gets CapturePoint10.
            var segment = ScriptableObject.CreateInstance<SegmentData>();
            segment.name = "Segment_" + difficulty;
            segment.Difficulty = difficulty;
            // Two monster spawn points at x -6 (z -4 and z 4) and the portal at x 6 make up the
            // monster block; the monster and army block names are the same in every segment.
            segment.MonsterBlockData = Block("Monster Block", BlockData.BlockType.Monster,
                CellAt(CellType.MonsterSpawnPoint, -6f, -4f), CellAt(CellType.MonsterSpawnPoint, -6f, 4f), CellAt(CellType.Portal, 6f, 0f));
            // The two buildings sit at opposite corners, (-8, 8) and (8, -8), with the rift at (0,
            // -10); each names a prefab type RegisterCity builds.
            var city = CellAt(CellType.Building, -8f, 8f);
            city.BuildingType = BuildingType.Building1;
            var city2 = CellAt(CellType.Building, 8f, -8f);
            city2.BuildingType = BuildingType.Building2;
            var rift = CellAt(CellType.Rift, 0f, -10f);
            rift.RiftType = RiftType.Small;
            segment.BlockDataList = new List<BlockData>
            {
                Block("City Block " + difficulty, BlockData.BlockType.City, city, city2, rift, CellAt(difficulty == 1 ? CellType.CapturePoint10 : CellType.CapturePoint14, 0f, 0f))
            };
            // The army spawns at x 2, the defense point stands at x 10 and the gatling turret at
            // (4, 8).
            segment.ArmyBlockData = Block("Army Block", BlockData.BlockType.Army,
                CellAt(CellType.ArmySpawnArea, 2f, 0f), CellAt(CellType.Defense, 10f, 0f), CellAt(CellType.GatlingTurret, 4f, 8f));
            // The segment and its minimap sprite share the name Segment_N, one registered under
            // Segments/ and the other under UI/MiniMap/Maps/.
            Resources.Register("Segments/" + segment.name, segment);
            var map = new Sprite();
            map.name = segment.name;
            Resources.Register("UI/MiniMap/Maps/" + segment.name, map);
        }
    }
}
