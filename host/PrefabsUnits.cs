// The units (Units/), their models (UnitModels/), abilities (Abilities/), spawnables (Spawnables/), projectiles
// and the unit canvases, as the game's prefab files held them. Abilities are keyed by AbilityType (Data/abilities
// says which unit carries which), units and models by UnitType.
using System;
using System.Linq;
using Assets.Abilities;
using Assets.Scripts.Abilities;
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.AI.Influence_Maps;
using Assets.Scripts.Data;
using Assets.Scripts.FX;
using Assets.Scripts.LevelDesign.Terrain;
using Assets.Scripts.Score;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Units.Army;
using Assets.Scripts.Units.Network;
using Assets.Scripts.Units.Network.Remote;
using Assets.Scripts.Utils;
using Assets.Scripts.Abilities.Simple_Attributes;
using Assets.Scripts.Weapons;
using Assets.Scripts.UI.MiniMap;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    internal static partial class GamePrefabs
    {
        /// <summary>
        /// Builds and registers the unit, ability, spawnable, terrain and UI prefabs by creating
        /// each object, adding components and filling their fields through Set. Helpers return the
        /// object they were given so calls nest and read from the inside out: Ability makes the
        /// prefab and its two models, then Damage, Radius, AutoAim and Shot each set one group of
        /// fields. Unit builds a whole unit from its model pair, bot senses and BotTree's behaviour
        /// tree. Some builders look up earlier prefabs through Get, so the networked unit prefabs
        /// come first in RegisterUnits and the FX prefabs come from RegisterAbilities.
        /// </summary>
        private static void RegisterTerrainParameters()
        {
            // One empty GlobalTerrainParameters asset is made for each TerrainType value, named
            // after it and registered under Terrain/GlobalParameters/<value>, so a new enum value
            // gets its asset with no change here.
            foreach (TerrainType terrainType in Enum.GetValues(typeof(TerrainType)))
            {
                var parameters = ScriptableObject.CreateInstance<GlobalTerrainParameters>();
                parameters.name = terrainType.ToString();
                Resources.Register("Terrain/GlobalParameters/" + terrainType, parameters);
            }
        }

        private static void RegisterUi()
        {
            foreach (bool monster in new[] { false, true })
            {
                // The false pass builds UI/ArmyUnitCanvas and the true pass UI/MonsterUnitCanvas;
                // both get the same Name child and UnitCanvas wiring, and they differ only in the
                // health bar class.
                GameObject canvas = Prefab(monster ? "UI/MonsterUnitCanvas" : "UI/ArmyUnitCanvas", typeof(RectTransform), typeof(Canvas), typeof(UnitCanvas), typeof(CanvasFollowWorldObject));
                GameObject bar = Child(canvas, "Health Bar", typeof(RectTransform));
                BaseHealthBar healthBar;
                if (monster)
                {
                    // The monster bar has one fill slider, one indication slider and three phase
                    // images, Phase 1 to Phase 3.
                    healthBar = bar.AddComponent<HealthBarMonster>();
                    Set(healthBar, "_container", Child(bar, "Container", typeof(RectTransform)));
                    Set(healthBar, "_healthBarFillSliders", new[] { Child(bar, "Fill", typeof(RectTransform), typeof(Slider)).GetComponent<Slider>() });
                    Set(healthBar, "_healthBarIndicationSliders", new[] { Child(bar, "Indication", typeof(RectTransform), typeof(Slider)).GetComponent<Slider>() });
                    Set(healthBar, "_phaseImages", new[] { Child(bar, "Phase 1", typeof(RectTransform), typeof(Image)).GetComponent<Image>(),
                        Child(bar, "Phase 2", typeof(RectTransform), typeof(Image)).GetComponent<Image>(), Child(bar, "Phase 3", typeof(RectTransform), typeof(Image)).GetComponent<Image>() });
                }
                else
                {
                    // The army bar wraps a ProgressBar that Bar builds under this bar object.
                    healthBar = bar.AddComponent<HealthBar>();
                    Set(healthBar, "_healthBarContainer", Child(bar, "Container", typeof(RectTransform)));
                    Set(healthBar, "_progressBar", Bar(bar));
                }
                GameObject name = Child(canvas, "Name", typeof(RectTransform), typeof(NameCanvas));
                Set(name.GetComponent<NameCanvas>(), "_text", Child(name, "Text", typeof(RectTransform), typeof(Text)).GetComponent<Text>());
                Set(name.GetComponent<NameCanvas>(), "_container", Child(name, "Container", typeof(RectTransform)));
                Set(name.GetComponent<NameCanvas>(), "_secondPlayerNeededImage", Child(name, "Second Player Needed", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
                // _basehealthBar takes whichever bar class was added above.
                Set(canvas.GetComponent<UnitCanvas>(), "_basehealthBar", healthBar);
                Set(canvas.GetComponent<UnitCanvas>(), "_nameCanvas", name.GetComponent<NameCanvas>());
                Set(canvas.GetComponent<UnitCanvas>(), "_canvasFollowWorldObject", canvas.GetComponent<CanvasFollowWorldObject>());
            }
            // Every MiniMapUnitType value gets a UI/MiniMap/<value> prefab, with the indicator
            // class chosen per value below.
            foreach (MiniMapUnitType type in Enum.GetValues(typeof(MiniMapUnitType)))
            {
                // Worked choice: CapturePoint takes the capture point indicator, while Barricade,
                // HealthBuilding and GatlingGun share the building indicator; any value not named
                // here falls through to MiniMapUnitIndicator.
                Type indicator = type == MiniMapUnitType.CapturePoint ? typeof(global::UI.MiniMap.MiniMapCapturePointIndicator)
                    : type == MiniMapUnitType.DefensePoint ? typeof(MiniMapDefensePointIndicator)
                    : type == MiniMapUnitType.SpawnArea ? typeof(MiniMapSpawnAreaIndicator)
                    : type == MiniMapUnitType.Barricade || type == MiniMapUnitType.HealthBuilding || type == MiniMapUnitType.GatlingGun ? typeof(MiniMapBuildingIndicator)
                    : typeof(MiniMapUnitIndicator);
                GameObject go = Prefab("UI/MiniMap/" + type, typeof(RectTransform), typeof(Image), indicator);
                // The type and the image are set through MiniMapBaseIndicator, whichever indicator
                // class was added.
                Set(go.GetComponent<MiniMapBaseIndicator>(), "_type", type);
                Set(go.GetComponent<MiniMapBaseIndicator>(), "_image", go.GetComponent<Image>());
            }
            // The local player's range of an ability, shown on the ground while the ability acts.
            GameObject range = Prefab("FX/Temporary Range Indicator", typeof(RectTransform), typeof(Canvas), typeof(Assets.Scripts.Player.RangeIndicator));
            Set(range.GetComponent<Assets.Scripts.Player.RangeIndicator>(), "_fillImage", Child(range, "Fill", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
            Set(range.GetComponent<Assets.Scripts.Player.RangeIndicator>(), "_leftBorder", Child(range, "Left Border", typeof(RectTransform), typeof(Image)).transform);
            Set(range.GetComponent<Assets.Scripts.Player.RangeIndicator>(), "_rightBorder", Child(range, "Right Border", typeof(RectTransform), typeof(Image)).transform);
            Set(range.GetComponent<Assets.Scripts.Player.RangeIndicator>(), "_circleImage", Child(range, "Circle", typeof(RectTransform), typeof(Image)).transform);
            Set(range.GetComponent<Assets.Scripts.Player.RangeIndicator>(), "_rectangleImage", Child(range, "Rectangle", typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>());
            // A separate health bar canvas, built with the same Container and Progress children as
            // the army unit canvas's bar.
            GameObject worldBar = Prefab("UI/Health Bar Canvas", typeof(RectTransform), typeof(Canvas), typeof(HealthBar));
            Set(worldBar.GetComponent<HealthBar>(), "_healthBarContainer", Child(worldBar, "Container", typeof(RectTransform)));
            Set(worldBar.GetComponent<HealthBar>(), "_progressBar", Bar(worldBar));
        }

        /// <summary>
        /// Builds the Progress child with Background, Fill and Mask images under it and returns its
        /// ProgressBar. The Background child made first is found again by name for
        /// _backgroundImage, so that name and the Find string must stay the same.
        /// </summary>
        private static ProgressBar Bar(GameObject parent)
        {
            var bar = Child(parent, "Progress", typeof(RectTransform), typeof(ProgressBar)).GetComponent<ProgressBar>();
            Set(bar, "_barBg", Child(bar.gameObject, "Background", typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>());
            Set(bar, "_backgroundImage", bar.transform.Find("Background").GetComponent<Image>());
            Set(bar, "_fillImage", Child(bar.gameObject, "Fill", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
            Set(bar, "_maskImage", Child(bar.gameObject, "Mask", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
            return bar;
        }

        /// <summary>An ability prefab of the given class and type, with its cooldown.</summary>
        private static T Ability<T>(AbilityType type, float cooldown) where T : BaseAbility
        {
            // The ability prefab lives at Abilities/<type>, e.g. Abilities/Minigun, and its two
            // models under AbilityModels/ and HighPolyAbilityModels/ with the same name.
            GameObject go = Prefab("Abilities/" + type, typeof(T));
            var ability = go.GetComponent<T>();
            Set(ability, "_type", type);
            Set(go.GetComponent<Cooldown>(), "_cooldownTime", cooldown);
            // The attributes component is added only when the prefab lacks one, and its list is
            // then reset to empty in either case.
            if (go.GetComponent<SimpleAbilityAttributes>() == null)
            {
                go.AddComponent<SimpleAbilityAttributes>();
            }
            Set(go.GetComponent<SimpleAbilityAttributes>(), "Attributes", new System.Collections.Generic.List<SimpleAbilityAttribute>());
            // The ability's own transform serves as its model container.
            Set(ability, "_modelContainer", go.transform);
            // The in-match model and the armory's high-detail one; a weapon's fires from the model's own point.
            foreach (string folder in new[] { "AbilityModels/", "HighPolyAbilityModels/" })
            {
                // Any T assignable to BaseWeapon gets a BaseWeaponModel and every other ability a
                // BaseAbilityModel; for example Ability<HitscanWeapon> gets weapon models and
                // Ability<StimpackAbility> ability models.
                GameObject model = Prefab(folder + type, typeof(BaseWeapon).IsAssignableFrom(typeof(T)) ? typeof(Assets.Scripts.BaseWeaponModel) : typeof(BaseAbilityModel));
                if (model.GetComponent<Assets.Scripts.BaseWeaponModel>() != null)
                {
                    // A weapon model's firing point is its own root transform.
                    Set(model.GetComponent<Assets.Scripts.BaseWeaponModel>(), "_firingPoint", model.transform);
                }
                Set(model.GetComponent<BaseAbilityModel>(), "_type", type);
                Set(model.GetComponent<BaseAbilityModel>(), "_whileActiveParticleSystems", new ParticleSystem[0]);
                Set(model.GetComponent<BaseAbilityModel>(), "_trailParticleSystems", new ParticleSystem[0]);
                // Each model gets an Animator child, and both of its particle system lists start
                // empty.
                Set(model.GetComponent<BaseAbilityModel>(), "_animator", Child(model, "Animator", typeof(Animator)).GetComponent<Animator>());
            }
            return ability;
        }

        /// <summary>
        /// Side and amount are stored together as one DynamicDamageAmount, and the same ability is
        /// returned so the call can nest inside the other helpers.
        /// </summary>
        private static T Damage<T>(T ability, UnitMetaType side, float amount) where T : BaseAbility
        {
            Set(ability, "_dynamicDamageAmount", new DynamicDamageAmount(side, amount));
            return ability;
        }

        /// <summary>
        /// Reads the PhysicsCastData already on the ability's object rather than adding one, and
        /// returns the ability for nesting.
        /// </summary>
        private static T Radius<T>(T ability, float radius) where T : BaseAbility
        {
            Set(ability.GetComponent<PhysicsCastData>(), "_sphereRadius", radius);
            return ability;
        }

        /// <summary>The weapon turns its unit toward the nearest monster in its range and shoots at it.</summary>
        private static T AutoAim<T>(T weapon) where T : BaseAbility
        {
            // An AutoAimComponent is added only when GetComponent returns null. Targets are the
            // monster, minion and rolling monster layers, and BulletCollisions is the mask it
            // checks for collisions.
            AutoAimComponent aim = weapon.GetComponent<AutoAimComponent>() ?? weapon.gameObject.AddComponent<AutoAimComponent>();
            Set(aim, "_targetLayerMask", (LayerMask)(Masks.Monster | Masks.Minion | Masks.RollingMonster));
            Set(aim, "_collisionLayerMask", (LayerMask)Masks.BulletCollisions);
            return weapon;
        }

        private static T Projectile<T>(string name) where T : BaseProjectile
        {
            // Projectiles are networked prefabs under Projectiles/<name> with a sphere collider of
            // radius 0.3.
            GameObject go = NetworkPrefab("Projectiles/" + name, typeof(T), typeof(SphereCollider));
            go.GetComponent<SphereCollider>().radius = 0.3f;
            // Triggers on a kinematic body: a projectile meets what it flies into (OnTriggerEnter) and moves only as its script moves it.
            foreach (Collider collider in go.GetComponents<Collider>())
            {
                collider.isTrigger = true;
            }
            // Only a Rigidbody that is already present is made kinematic without gravity; none is
            // added here.
            if (go.GetComponent<Rigidbody>() != null)
            {
                go.GetComponent<Rigidbody>().isKinematic = true;
                go.GetComponent<Rigidbody>().useGravity = false;
            }
            // Every projectile built here goes on the ArmyProjectile layer; all the callers in
            // RegisterAbilities are army weapons.
            go.layer = Layers.ArmyProjectile;
            return go.GetComponent<T>();
        }

        /// <summary>A projectile weapon's shot: its speed, and the blast that hurts the monsters around where it explodes.</summary>
        private static T Shot<T>(T weapon, float speed, float blastRadius) where T : BaseProjectileWeapon
        {
            // Sets speed and blast radius on the weapon, with the blast masked to the monster,
            // minion and rolling monster layers.
            Set(weapon, "_fireSpeed", speed);
            Set(weapon, "_blastRadius", blastRadius);
            Set(weapon, "_damageLayerMask", (LayerMask)(Masks.Monster | Masks.Minion | Masks.RollingMonster));
            return weapon;
        }

        private static void RegisterAbilities()
        {
            // The two constants keep the side argument to Damage short in the calls below.
            const UnitMetaType army = UnitMetaType.Army;
            const UnitMetaType monster = UnitMetaType.Monster;
            // Army weapons.
            GameObject trail = Prefab("FX/BulletTrail", typeof(BulletTrail), typeof(MeshRenderer));
            Set(trail.GetComponent<BulletTrail>(), "_bulletRenderer", trail.GetComponent<MeshRenderer>());
            GameObject ricochet = Prefab("FX/Ricochet", typeof(Assets.Scripts.FX.BaseEffect));
            Set(ricochet.GetComponent<Assets.Scripts.FX.BaseEffect>(), "_maxDuration", 0.2f);
            // Worked values: LaserBeam fires every 0.1 for 6 damage and Minigun every 0.15 for 8,
            // both auto-aimed; GatlingGun and HumveeGun fire every 0.15 for 8 with no auto-aim.
            foreach (AbilityType hitscan in new[] { AbilityType.Minigun, AbilityType.GatlingGun, AbilityType.HumveeGun, AbilityType.LaserBeam })
            {
                // The soldier's minigun and the helicopter's laser aim themselves (auto-aim hitscan weapons, the one hitscan kind AutoAimComponent takes); the gunners' guns fire where their unit faces.
                HitscanWeapon weapon = hitscan == AbilityType.LaserBeam ? AutoAim(Damage(Ability<AutoAimHitscanWeapon>(hitscan, 0.1f), army, 6f))
                    : hitscan == AbilityType.Minigun ? AutoAim(Damage(Ability<AutoAimHitscanWeapon>(hitscan, 0.15f), army, 8f)) : Damage(Ability<HitscanWeapon>(hitscan, 0.15f), army, 8f);
                // All four hitscan weapons reach 15 and share the trail and ricochet made above.
                Set(weapon, "_firingRange", 15f);
                Set(weapon, "_bulletTrailPrefab", trail.GetComponent<BulletTrail>());
                Set(weapon, "_ricochetPrefab", ricochet.GetComponent<Assets.Scripts.FX.BaseEffect>());
            }
            // Read from the inside out: RocketLauncher has a cooldown of 1 and does 30 damage, its
            // shot flies at 20 with a blast radius of 3, and its projectile is a TimedProjectile
            // named Rocket. The plasma blaster, rocket barrage and jet nuke lines follow the same
            // pattern.
            Set(Shot(Damage(Ability<RocketProjectileWeapon>(AbilityType.RocketLauncher, 1f), army, 30f), 20f, 3f), "_projectilePrefab", Projectile<TimedProjectile>("Rocket"));
            Set(Shot(Damage(Ability<PlasmaBlasterWeapon>(AbilityType.PlasmaBlaster, 1.5f), army, 12f), 25f, 2f), "_projectilePrefab", Projectile<TimedProjectile>("PlasmaBolt"));
            // The flamethrower and flak cannon get no projectile. Their sphere radii are 4 and 5,
            // _attackLayer limits them to the monster layers, and only the flamethrower auto-aims.
            Set(AutoAim(Radius(Damage(Ability<FlamethrowerWeapon>(AbilityType.Flamethrower, 0.1f), army, 4f), 4f)), "_attackLayer", (LayerMask)(Masks.Monster | Masks.Minion | Masks.RollingMonster));
            Set(Radius(Damage(Ability<FlakCannon>(AbilityType.FlakCannon, 0.5f), army, 15f), 5f), "_attackLayer", (LayerMask)(Masks.Monster | Masks.Minion | Masks.RollingMonster));
            Set(Shot(Damage(Ability<RocketBarrageProjectileWeapon>(AbilityType.RocketBarrage, 2f), army, 10f), 20f, 2f), "_projectilePrefab", Projectile<RocketBarrageProjectile>("BarrageRocket"));
            // The jet nuke has the longest weapon cooldown here, 12, with 80 damage and a blast
            // radius of 6.
            Set(Shot(Damage(Ability<JetNukeAbility>(AbilityType.JetNuke, 12f), army, 80f), 20f, 6f), "_projectilePrefab", Projectile<JetRocketProjectile>("JetNukeRocket"));
            // The artillery cannon's shell reaches at most 20, and its Crosshair child shows a
            // Marker and a Distance text.
            ArtilleryProjectileWeapon cannon = Shot(Damage(Ability<ArtilleryProjectileWeapon>(AbilityType.ArtilleryCannon, 1.5f), army, 25f), 15f, 3f);
            Set(cannon, "_projectilePrefab", Projectile<ArtilleryProjectile>("ArtilleryShell"));
            Set(cannon, "_maxDistance", 20f);
            GameObject crosshair = Child(cannon.gameObject, "Crosshair", typeof(ArtilleryCrosshair));
            Set(crosshair.GetComponent<ArtilleryCrosshair>(), "_markerObject", Child(crosshair, "Marker"));
            Set(crosshair.GetComponent<ArtilleryCrosshair>(), "_distanceText", Child(crosshair, "Distance", typeof(RectTransform), typeof(Text)).GetComponent<Text>());
            Set(cannon, "_artilleryCrosshair", crosshair.GetComponent<ArtilleryCrosshair>());
            // The soldier's grenade: armed by its button, thrown where the player then taps the ground.
            ActivatedTapArtilleryProjectileWeapon grenade = Damage(Ability<ActivatedTapArtilleryProjectileWeapon>(AbilityType.Grenade, 6f), army, 150f);
            // The grenade's shot fields are set one by one below instead of through Shot, with the
            // same monster layer mask; a tap beyond its range of 15 is resolved to the selected
            // nearest target.
            GrenadeProjectile grenadeShell = Projectile<GrenadeProjectile>("Grenade");
            // The grenade shell has a Model child, which it gets as _modelTransform.
            Set(grenadeShell, "_modelTransform", Child(grenadeShell.gameObject, "Model").transform);
            Set(grenade, "_projectilePrefab", grenadeShell);
            Set(grenade, "_maxDistance", 15f);
            Set(grenade, "_fireSpeed", 20f);
            Set(grenade, "_blastRadius", 3f);
            Set(grenade, "_damageLayerMask", (LayerMask)(Masks.Monster | Masks.Minion | Masks.RollingMonster));
            Set(grenade, "_outOfRangeTapHandling", OutOfRangeTapResolveType.SelectedNearestTarget);
            // Like the artillery cannon, the grenade has its own crosshair with Marker and
            // Distance children.
            GameObject grenadeCrosshair = Child(grenade.gameObject, "Crosshair", typeof(ArtilleryCrosshair));
            Set(grenadeCrosshair.GetComponent<ArtilleryCrosshair>(), "_markerObject", Child(grenadeCrosshair, "Marker"));
            Set(grenadeCrosshair.GetComponent<ArtilleryCrosshair>(), "_distanceText", Child(grenadeCrosshair, "Distance", typeof(RectTransform), typeof(Text)).GetComponent<Text>());
            Set(grenade, "_artilleryCrosshair", grenadeCrosshair.GetComponent<ArtilleryCrosshair>());
            // The helicopter's carpet bomb: it climbs and drops its bombs straight down on what is below it.
            CarpetBombProjectileWeapon carpetBomb = Damage(Ability<CarpetBombProjectileWeapon>(AbilityType.CarpetBomb, 8f), army, 5f);
            // Each carpet bomb lives at most 1, does 5 damage and blasts a radius of 3.
            Set(carpetBomb, "_projectilePrefab", Projectile<CarpetBombProjectile>("CarpetBomb"));
            Set(carpetBomb, "_maximumProjectileLifetime", 1f);
            Set(carpetBomb, "_blastRadius", 3f);
            Set(carpetBomb, "_damageLayerMask", (LayerMask)(Masks.Monster | Masks.Minion | Masks.RollingMonster));
            // Army support.
            // The stimpack: faster and harder-hitting for its duration.
            Set(Ability<StimpackAbility>(AbilityType.Stimpack, 10f), "_buffEffects", new[]
            {
                new UnitTemporalStatModifier { StatModifierType = TemporalStatModifierType.Speed, Modifier = 1.5f },
                new UnitTemporalStatModifier { StatModifierType = TemporalStatModifierType.DamageDone, Modifier = 1.5f }
            });
            // The jetpack runs nested under a composite that lasts its flight.
            Composite<JetpackAbility>(AbilityType.Jetpack, 6f, 3f);
            // The medic's shield area shields the army around it for its duration.
            PersonalShieldAreaAbility shieldArea = Radius(Ability<PersonalShieldAreaAbility>(AbilityType.PersonalShieldArea, 12f), 6f);
            // The shield area has a radius of 6, affects every army layer and shields for 4, on a
            // cooldown of 12.
            Set(shieldArea, "_affectedLayers", (LayerMask)Masks.AllArmy);
            Set(shieldArea, "_shieldDuration", 4f);
            // Dash does 10 damage through its _damageLayerMask of monster layers; Boost and
            // PersonalShield get only a cooldown and their models.
            Set(Damage(Ability<DashAbility>(AbilityType.Dash, 5f), army, 10f), "_damageLayerMask", (LayerMask)(Masks.Monster | Masks.Minion | Masks.RollingMonster));
            Ability<BoostAbility>(AbilityType.Boost, 6f);
            Ability<PersonalShieldAbility>(AbilityType.PersonalShield, 10f);
            // Jump does 20 damage in a radius of 4 to the monster layers, through a field named
            // _damageMask rather than _damageLayerMask.
            Set(Radius(Damage(Ability<JumpAbility>(AbilityType.Jump, 6f), army, 20f), 4f), "_damageMask", (LayerMask)(Masks.Monster | Masks.Minion | Masks.RollingMonster));
            // AreaStun has no damage amount set, only a radius of 5 and the monster layers.
            Set(Radius(Ability<AreaStunAbility>(AbilityType.AreaStun, 10f), 5f), "_affectedLayers", (LayerMask)(Masks.Monster | Masks.Minion | Masks.RollingMonster));
            // Army deployables.
            Set(Ability<SpawnAbility>(AbilityType.AutoTurret, 12f), "_spawnableType", SpawnableType.AutoTurret);
            // Each deployable ability names a SpawnableType that RegisterSpawnables builds a
            // Spawnables/ prefab for, and all four have a cooldown of 12.
            Set(Ability<SpawnAbility>(AbilityType.EnergyPylon, 12f), "_spawnableType", SpawnableType.EnergyPylon);
            Set(Ability<SpawnAbility>(AbilityType.EnergyShield, 12f), "_spawnableType", SpawnableType.EnergyShield);
            Set(Ability<ArtillerySmokeBombAbility>(AbilityType.ArtillerySmokeBomb, 12f), "_spawnableType", SpawnableType.SmokeBomb);
            // Monster abilities.
            Radius(Damage(Ability<MonsterSwipeAbility>(AbilityType.MonsterSwipe, 1f), monster, 25f), 3f);
            // Bite reuses the swipe class under its own type, with a cooldown of 0.8, 18 damage
            // and a radius of 2.5; the bug minion's bite in RegisterUnits is a separate child with
            // its own values.
            Radius(Damage(Ability<MonsterSwipeAbility>(AbilityType.Bite, 0.8f), monster, 18f), 2.5f);
            // MonsterSmash has a cooldown of 8, does 40 damage in a radius of 4 and gets a Crack
            // animator child.
            MonsterSmashAbility smash = Radius(Damage(Ability<MonsterSmashAbility>(AbilityType.MonsterSmash, 8f), monster, 40f), 4f);
            Set(smash, "_crackAnimator", Child(smash.gameObject, "Crack", typeof(Animator)).GetComponent<Animator>());
            // A rock formation for each of its three smashes.
            Set(smash, "_rockFormationAnimators", new[] { 1, 2, 3 }.Select(i => Child(smash.gameObject, "Rocks " + i, typeof(Animator)).GetComponent<Animator>()).ToArray());
            // The blast wave affects every army layer in a radius of 6; burrow gets only a
            // cooldown of 8.
            Set(Radius(Ability<MonsterBlastWaveAbility>(AbilityType.MonsterBlastWave, 10f), 6f), "_affectedLayers", (LayerMask)Masks.AllArmy);
            Ability<MonsterBurrowAbility>(AbilityType.MonsterBurrow, 8f);
            // The crawl ball runs nested under a composite that lasts its duration.
            Composite<CrawlballAbility>(AbilityType.Crawlball, 10f, 3f);
        }

        /// <summary>An ability of the given class nested under a composite of its type that lasts the duration.</summary>
        private static T Composite<T>(AbilityType type, float cooldown, float duration) where T : BaseAbility
        {
            // The composite takes the type's Abilities/ prefab and cooldown. The nested child is
            // named after the type (e.g. Jetpack) and has the same _type, and it is the only entry
            // in _baseAbilities.
            CompositeDurationAbility composite = Ability<CompositeDurationAbility>(type, cooldown);
            GameObject nested = Child(composite.gameObject, type.ToString(), typeof(T));
            Set(nested.GetComponent<T>(), "_type", type);
            // The duration is separate from the cooldown: the jetpack waits 6 between uses and
            // lasts 3.
            Set(composite, "_abilityDuration", duration);
            Set(composite, "_baseAbilities", new BaseAbility[] { nested.GetComponent<T>() });
            return nested.GetComponent<T>();
        }

        private static void RegisterSpawnables()
        {
            // The monster wall is networked with 200 life on the Walls layer, and its Model child
            // is its _model.
            GameObject wall = NetworkPrefab("Spawnables/MonsterWall", typeof(MonsterWall), typeof(BoxCollider), typeof(NetworkedDamageable));
            Set(wall.GetComponent<MonsterWall>(), "_type", SpawnableType.MonsterWall);
            Set(wall.GetComponent<MonsterWall>(), "_model", Child(wall, "Model").transform);
            Life(wall.GetComponent<Damageable>(), UnitMetaType.Monster, 200f);
            wall.layer = Layers.Walls;

            GameObject turret = NetworkPrefab("Spawnables/AutoTurret", typeof(AutoTurret), typeof(SphereCollider), typeof(NetworkedDamageable));
            Set(turret.GetComponent<AutoTurret>(), "_type", SpawnableType.AutoTurret);
            GameObject turretModel = Child(turret, "Model");
            Set(turret.GetComponent<AutoTurret>(), "_model", turretModel.transform);
            // The auto turret detects within 10, and its gun's firing range is the same 10.
            Set(turret.GetComponent<AutoTurret>(), "_detectionRadius", 10f);
            // The gun (its firing point) sits on the model, which turns toward the target.
            GameObject turretGun = Child(turretModel, "Gun", typeof(HitscanWeapon));
            Set(turretGun.GetComponent<HitscanWeapon>(), "_type", AbilityType.AutoTurret);
            Set(turretGun.GetComponent<HitscanWeapon>(), "_dynamicDamageAmount", new DynamicDamageAmount(UnitMetaType.Army, 5f));
            Set(turretGun.GetComponent<HitscanWeapon>(), "_firingRange", 10f);
            // The trail and ricochet are looked up by path through Get from the prefabs
            // RegisterAbilities created, so RegisterAbilities has to run before this.
            Set(turretGun.GetComponent<HitscanWeapon>(), "_bulletTrailPrefab", Get("FX/BulletTrail").GetComponent<BulletTrail>());
            Set(turretGun.GetComponent<HitscanWeapon>(), "_ricochetPrefab", Get("FX/Ricochet").GetComponent<Assets.Scripts.FX.BaseEffect>());
            // The turret gun fires every 0.3 for 5 damage; the turret itself has 100 life on the
            // ArmyTraps layer.
            Set(turretGun.GetComponent<Cooldown>(), "_cooldownTime", 0.3f);
            Set(turret.GetComponent<AutoTurret>(), "_equippedWeapon", turretGun.GetComponent<HitscanWeapon>());
            Life(turret.GetComponent<Damageable>(), UnitMetaType.Army, 100f);
            turret.layer = Layers.ArmyTraps;

            GameObject pylon = NetworkPrefab("Spawnables/EnergyPylon", typeof(EnergyPylon), typeof(SphereCollider), typeof(NetworkedDamageable));
            Set(pylon.GetComponent<EnergyPylon>(), "_type", SpawnableType.EnergyPylon);
            // Pylons in range of each other are joined by a connector from hook to hook; engineers see that range.
            Set(pylon.GetComponent<EnergyPylon>(), "_connectorHookTransform", Child(pylon, "Connector Hook").transform);
            Set(pylon.GetComponent<EnergyPylon>(), "_engineerRangeIndicator", Child(pylon, "Range Indicator").transform);
            // Every pylon is handed the same PylonConnector prefab, and its range is 10.
            Set(pylon.GetComponent<EnergyPylon>(), "_pylonConnectorPrefab", Prefab("Spawnables/PylonConnector", typeof(PylonConnector)).GetComponent<PylonConnector>());
            Set(pylon.GetComponent<EnergyPylon>(), "_range", 10f);
            // Pylons have 80 life and share the ArmyTraps layer with the auto turret.
            Life(pylon.GetComponent<Damageable>(), UnitMetaType.Army, 80f);
            pylon.layer = Layers.ArmyTraps;

            GameObject shield = NetworkPrefab("Spawnables/EnergyShield", typeof(EnergyShield), typeof(Animator), typeof(NetworkedDamageable));
            Set(shield.GetComponent<EnergyShield>(), "_type", SpawnableType.EnergyShield);
            // It protects the army inside it and shows its hits.
            Set(shield.GetComponent<EnergyShield>(), "_protectionLayerMask", (LayerMask)Masks.AllArmy);
            Set(shield.GetComponent<EnergyShield>(), "_shieldHitParticleSystem", Child(shield, "Hit", typeof(ParticleSystem)).GetComponent<ParticleSystem>());
            Set(shield.GetComponent<EnergyShield>(), "_shockwaveParticleSystem", Child(shield, "Shockwave", typeof(ParticleSystem)).GetComponent<ParticleSystem>());
            // The shield's sphere collider has a radius of 3, and the shield has 150 life.
            shield.GetComponent<SphereCollider>().radius = 3f;
            Life(shield.GetComponent<Damageable>(), UnitMetaType.Army, 150f);

            // The smoke bomb gets no life and no layer here; its only wired child is Smoke Spread
            // Point.
            GameObject smoke = NetworkPrefab("Spawnables/SmokeBomb", typeof(SphereCollider), typeof(SmokeBomb));
            Set(smoke.GetComponent<SmokeBomb>(), "_type", SpawnableType.SmokeBomb);
            Set(smoke.GetComponent<SmokeBomb>(), "_smokeSpreadPoint", Child(smoke, "Smoke Spread Point").transform);
        }

        /// <summary>
        /// Life is stored the same way as damage, as a DynamicDamageAmount made of side and amount.
        /// </summary>
        private static void Life(Damageable damageable, UnitMetaType side, float life)
        {
            Set(damageable, "_dynamicLifeAmount", new DynamicDamageAmount(side, life));
        }

        /// <summary>A unit prefab: its network identity, unit class, life (sent to clients), score, collider on the side's layer, model and bot tree.</summary>
        private static GameObject Unit<T>(UnitType type, float life, int layer) where T : BaseUnit
        {
            // The prefab path is Units/<type>, e.g. Units/Medic. The layer comes from
            // RegisterUnits: Army, AirUnits, Vehicles, Buildings, Monster or Minions.
            GameObject go = NetworkPrefab("Units/" + type, typeof(UnitScoreManager), typeof(CapsuleCollider), typeof(Animator), typeof(T), typeof(NetworkedDamageable));
            go.layer = layer;
            // A kinematic body: the unit's triggers (the mount detector) meet the world's colliders.
            var body = go.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.useGravity = false;
            var unit = go.GetComponent<T>();
            Set(unit, "_type", type);
            // Every unit's ability list starts empty; the bug minion's is the only one
            // RegisterUnits fills.
            Set(unit, "_abilities", new System.Collections.Generic.List<BaseAbility>());
            Set(unit, "_modelPosition", Child(go, "Model Position").transform);
            Set(unit, "_topPivot", Child(go, "Top Pivot").transform);
            Set(unit, "CameraFollowTransform", go.transform);
            Set(unit, "_networkViewArea", Child(go, "Network View Area", typeof(Assets.Scripts.Networking.PlayerNetworkViewArea)).GetComponent<Assets.Scripts.Networking.PlayerNetworkViewArea>());
            // Both lookups need the networked unit prefabs that RegisterUnits makes before its
            // first Unit call.
            Set(unit, "_localNetworkedUnitPrefab", Get("Units/Network/LocalNetworkedUnit").GetComponent<LocalNetworkedUnit>());
            Set(unit, "_remoteNetworkedUnitPrefab", Get("Units/Network/RemoteNetworkedUnit").GetComponent<RemoteNetworkedUnit>());
            // Vehicles and walkers turn toward the stick; the rest face it at once.
            Set(unit, "_baseMovementSpeedMultiplier", type.IsUnitTypeMonster() ? 1f : 1.4f);
            Set(unit, "_rotationTurnSpeed", type == UnitType.Mech || type == UnitType.Humvee ? 180f : 0f);
            Life(go.GetComponent<Damageable>(), type.IsUnitTypeMonster() ? UnitMetaType.Monster : UnitMetaType.Army, life);
            // Health comes back slowly once the unit has gone unhurt for a while (the tutorial forces it at once).
            Set(go.AddComponent<PassiveHealthRegeneration>(), "_damageFreeActivationSlidingWindow", 5f);
            // Every unit gets the tree BotTree builds for its type; only the bug minion keeps the
            // default start setting and gets no BotSenses.
            go.AddComponent<BehaviorTree>().RootTask = BotTree(type);
            if (type != UnitType.BugMinion)
            {
                // A bot's controller starts the tree of the unit it gets.
                go.GetComponent<BehaviorTree>().StartWhenEnabled = false;
                BotSenses(go, type);
            }
            // What the unit earns score for: the army for damage, absorbing, stunning, slowing and buffing; monsters
            // for destruction, ground gained toward the army's side and the defense point.
            if (type.IsUnitTypeMonster())
            {
                // Right fits the segments, where monsters start on the left and the defense point
                // stands at x 10.
                Set(go.AddComponent<TravelDistanceScoreHandler>(), "_travelDirection", TravelDistanceScoreHandler.TravelDirectionType.Right);
                go.AddComponent<Assets.Scripts.Score.Handlers.DestructionScoreHandler>();
                go.AddComponent<DefensePointDestroyedScoreHandler>();
            }
            else
            {
                foreach (Type handler in new[] { typeof(DamageInflictedScoreHandler), typeof(DamageAbsorbedScoreHandler), typeof(StunnedEnemyScoreHandler), typeof(FrozeEnemyScoreHandler), typeof(BuffedAllyScoreHandler) })
                {
                    go.AddComponent(handler);
                }
            }
            // Crawler and BugMinion use the crawler model, other monster types the bruiser model,
            // and army units BaseUnitModel; the animation listener goes on the in-match model
            // only, not the high-detail one.
            if (type == UnitType.Crawler || type == UnitType.BugMinion)
            {
                UnitModel<CrawlerModel>(type).gameObject.AddComponent<CrawlerAnimationListener>();
            }
            else if (type.IsUnitTypeMonster())
            {
                UnitModel<BruiserModel>(type).gameObject.AddComponent<MonsterAnimationListener>();
            }
            else
            {
                UnitModel<BaseUnitModel>(type);
            }
            return go;
        }

        /// <summary>The unit's in-match model (returned) and the armory's high-detail one.</summary>
        private static T UnitModel<T>(UnitType type) where T : BaseUnitModel
        {
            // The high-detail model is built first and not returned; the caller gets the in-match
            // one to add to.
            UnitModel<T>("HighPolyUnitModels/", type);
            return UnitModel<T>("UnitModels/", type);
        }

        private static T UnitModel<T>(string folder, UnitType type) where T : BaseUnitModel
        {
            // Both folders get the same component set, e.g. HighPolyUnitModels/Bruiser and
            // UnitModels/Bruiser.
            GameObject go = Prefab(folder + type, typeof(Animator), typeof(MaterialController), typeof(T));
            var model = go.GetComponent<T>();
            Set(model, "_materialController", go.GetComponent<MaterialController>());
            // The mesh the material controller tints (blank art: a renderer with a plain material).
            Child(go, "Mesh", typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = (Material)Activator.CreateInstance(typeof(Material), true);
            // Monster models also get a Meshes container and bruiser models the left and right
            // swipe effects; a model can pass both checks.
            if (model is MonsterModel)
            {
                Set(model, "_meshesContainer", Child(go, "Meshes"));
            }
            if (model is BruiserModel)
            {
                Set(model, "_swipeEffectRightGameobject", Child(go, "Swipe Effect Right"));
                Set(model, "_swipeEffectLeftGameobject", Child(go, "Swipe Effect Left"));
            }
            Set(model, "_type", type);
            // Every model has exactly three ability containers, Ability 0 to Ability 2.
            Set(model, "_abilityContainers", new[] { Child(go, "Ability 0").transform, Child(go, "Ability 1").transform, Child(go, "Ability 2").transform });
            Set(model, "_dynamicTransforms", new Transform[0]);
            Set(model, "_staticTransforms", new Transform[0]);
            Set(model, "_personalShieldEffectContainer", Child(go, "Shield Effect").transform);
            // The soldier and air unit types get a HelicopterMovementController on both of their
            // models.
            if (type == UnitType.Soldier || type.IsAirUnitType())
            {
                go.AddComponent<HelicopterMovementController>();
            }
            return model;
        }

        private static void RegisterUnits()
        {
            // These two networked prefabs have to exist before the first Unit call, which looks
            // them up.
            NetworkPrefab("Units/Network/LocalNetworkedUnit", typeof(LocalNetworkedUnit));
            NetworkPrefab("Units/Network/RemoteNetworkedUnit", typeof(RemoteNetworkedUnit));

            foreach (UnitType humanoid in new[] { UnitType.Soldier, UnitType.DummySoldier })
            {
                // Soldier and DummySoldier are both Soldier units with 100 life and a mount
                // detector.
                Humanoid(Unit<Soldier>(humanoid, 100f, Layers.Army));
            }
            // The RPG soldier is a humanoid too; it is built in steps so the airborne handler can
            // be added afterwards.
            GameObject rpgSoldier = Unit<RpgSoldier>(UnitType.RpgSoldier, 100f, Layers.Army);
            Humanoid(rpgSoldier);
            // Its jetpack lifts it into the air.
            rpgSoldier.AddComponent<AirborneHandler>();
            // Medic has 100 life and Engineer 120; the helicopters, jet, mech and artillery below
            // get no mount detector.
            Humanoid(Unit<Medic>(UnitType.Medic, 100f, Layers.Army));
            Humanoid(Unit<Engineer>(UnitType.Engineer, 120f, Layers.Army));
            Unit<Helicopter>(UnitType.Helicopter, 120f, Layers.AirUnits);
            Unit<Helicopter>(UnitType.DummyHelicopter, 120f, Layers.AirUnits);
            // Its turn rate (degrees a second) keeps the turn radius well inside the map's 30 m depth.
            Set(Unit<JetFighter>(UnitType.JetFighter, 100f, Layers.AirUnits).GetComponent<JetFighter>(), "_rotationSpeed", 90f);
            // The mech's jump reads its character controller's height and radius.
            Unit<Mech>(UnitType.Mech, 250f, Layers.Army).AddComponent<CharacterController>();
            Unit<Artillery>(UnitType.Artillery, 120f, Layers.Army);

            // The humvee names its gunner unit type. The humvee and gatling turret gunners are
            // units of their own with BaseNetworkedGunner, and the turret gunner sits on the
            // Buildings layer like the turret cell.
            GameObject humvee = Unit<Humvee>(UnitType.Humvee, 200f, Layers.Vehicles);
            Set(humvee.GetComponent<BaseNetworkedMountableUnit>(), "_gunnerUnitType", UnitType.HumveeGunner);
            Unit<HumveeGunner>(UnitType.HumveeGunner, 200f, Layers.Vehicles).AddComponent<BaseNetworkedGunner>();
            Unit<GatlingTurretGunner>(UnitType.GatlingTurretGunner, 200f, Layers.Buildings).AddComponent<BaseNetworkedGunner>();

            foreach (UnitType monsterType in new[] { UnitType.Bruiser, UnitType.DummyMonster })
            {
                // Bruiser and DummyMonster have 1000 life; the chain adds MonsterDynamicLife and
                // then, through its gameObject, UnitCollisionHandler.
                Unit<Bruiser>(monsterType, 1000f, Layers.Monster).AddComponent<MonsterDynamicLife>().gameObject.AddComponent<UnitCollisionHandler>();
            }
            // The tutorial's scripted units: a phase sets their state, their tree acts it out.
            foreach (UnitType scripted in new[] { UnitType.DummyMonster, UnitType.DummySoldier, UnitType.DummyHelicopter })
            {
                // This runs after all three dummy units have been created above, since it fetches
                // them by path.
                Get("Units/" + scripted).AddComponent<TutorialAI>();
            }
            // The crawler has 800 life and also gets the ability that passively spawns bug
            // minions.
            GameObject crawler = Unit<Crawler>(UnitType.Crawler, 800f, Layers.Monster);
            crawler.AddComponent<MonsterDynamicLife>();
            crawler.AddComponent<UnitCollisionHandler>();
            crawler.AddComponent<MonsterPassiveSpawnBugMinionAbility>();
            // The map its bug minions find their paths on.
            GameObject minionAi = Child(crawler, "Minion AI", typeof(InfluenceMapDirectives));
            // The Minion AI child sits on the Minions layer and is tied to the crawler with
            // _isAiPlayer false and no mask directives.
            minionAi.layer = Layers.Minions;
            var minionDirectives = minionAi.GetComponent<InfluenceMapDirectives>();
            Set(minionDirectives, "_unit", crawler.GetComponent<Crawler>());
            Set(minionDirectives, "_isAiPlayer", false);
            Set(minionDirectives, "_influenceMaskDirectives", new InfluenceMaskDirective[0]);
            Set(crawler.GetComponent<Crawler>(), "_minionInfluenceDirectives", minionDirectives);

            // Bug minions have 20 life. Their Bite child does 3 damage in a radius of 1.5 and
            // becomes the only entry in their ability list, replacing the empty list Unit set.
            GameObject minion = Unit<BugMinion>(UnitType.BugMinion, 20f, Layers.Minions);
            GameObject bite = Child(minion, "Bite", typeof(MonsterSwipeAbility));
            Set(bite.GetComponent<MonsterSwipeAbility>(), "_type", AbilityType.Bite);
            Set(bite.GetComponent<MonsterSwipeAbility>(), "_dynamicDamageAmount", new DynamicDamageAmount(UnitMetaType.Monster, 3f));
            Set(bite.GetComponent<PhysicsCastData>(), "_sphereRadius", 1.5f);
            Set(minion.GetComponent<BugMinion>(), "_abilities", new System.Collections.Generic.List<BaseAbility> { bite.GetComponent<MonsterSwipeAbility>() });
        }

        /// <summary>A humanoid detects free vehicles and turrets it may mount with a trigger sphere on a child.</summary>
        private static void Humanoid(GameObject unit)
        {
            // The detector is a trigger sphere of radius 3 on the MountableDetector layer.
            GameObject detector = Child(unit, "Mountable Detector", typeof(SphereCollider), typeof(FreeMountableUnitDetector));
            detector.layer = Layers.MountableDetector;
            detector.GetComponent<SphereCollider>().isTrigger = true;
            detector.GetComponent<SphereCollider>().radius = 3f;
            // Off until the unit is flagged as the local player's (BaseHumanoidUnit.FlagAsPlayerOwnedUnit): on a client
            // another player's or a bot's detector would show and hide this player's mount button.
            detector.SetActive(false);
            Set(unit.GetComponent<BaseHumanoidUnit>(), "_freeMountableUnitDetector", detector.GetComponent<FreeMountableUnitDetector>());
        }

        /// <summary>
        /// What the bot's tasks read on its unit: the influence map (army bots keep their main weapon's range from the
        /// monsters) with its pathfinding seeker, and the counter of its reaction delays.
        /// </summary>
        private static void BotSenses(GameObject go, UnitType type)
        {
            // Every unit but the bug minion gets influence directives, a seeker and a counter;
            // monsters get no mask directive and return early.
            var directives = go.AddComponent<InfluenceMapDirectives>();
            go.AddComponent<Pathfinding.Seeker>();
            go.AddComponent<ConditionalCounter>();
            if (type.IsUnitTypeMonster())
            {
                Set(directives, "_influenceMaskDirectives", new InfluenceMaskDirective[0]);
                return;
            }
            // Army bots get a single Range mask applied with Min.
            var range = new InfluenceMaskDirective();
            Set(range, "_maskType", MaskType.Range);
            Set(range, "_applicationType", MaskApplicationType.Min);
            Set(directives, "_influenceMaskDirectives", new[] { range });
        }

        /// <summary>
        /// The bot AI, run whole on each frame: army bots look for monsters and go where the influence is highest,
        /// monsters look for the army and go for the defense point; both fire their main weapon at the nearest enemy in
        /// range. Each frame ends with the unit's input built from the shared movement, rotation and fire values.
        /// </summary>
        private static BehaviorDesigner.Runtime.Tasks.Task BotTree(UnitType type)
        {
            // The shared variables link the tasks: the detector fills UnitData, the movement and
            // fire tasks write direction, rotation, firing and target, and InputAction reads them.
            var movement = new SharedVector2 { Name = "MovementDirection" };
            var rotation = new SharedShort { Name = "Rotation", Value = short.MaxValue };
            var firing = new SharedBoolArray { Name = "IsFiring" };
            var target = new SharedVector2 { Name = "Target" };
            var units = new SharedUnitData { Name = "UnitData", Value = new System.Collections.Generic.List<UnitData>() };
            var input = new InputAction { MovementDirection = movement, Rotation = rotation, IsFiring = firing, Target = target };
            // ResetFireAction, FireAction and InputAction all share the same IsFiring array.
            var reset = new ResetFireAction { IsFiring = firing };
            bool minion = type == UnitType.BugMinion;
            // A bug minion counts as a monster here whatever IsUnitTypeMonster returns, so it
            // takes the monster branches.
            bool monster = type.IsUnitTypeMonster() || minion;
            // A bug minion walks to spots near its parent monster and bites at once (it has no player's reaction time).
            var spot = new SharedVector3();
            // The reached flag starts true, and the spot and flag are shared by GoToSetTarget and
            // the follow action added below.
            var reached = new SharedBool { Value = true };
            // Worked choice: BugMinion walks to the shared spot, any other monster goes for the
            // defense point, and army units go to the highest influence.
            GoToTarget move = minion ? new GoToSetTarget { Target = spot, ReachedTargetTrigger = reached }
                : monster ? new GoToDefensePoint() : new GoToHighestInfluenceAction();
            // The path's next node is the first one more than a metre away (a unit standing on a node steps on).
            move.MovementDirection = movement;
            move.Rotation = rotation;
            move.PathTileLock = 1f;
            // Monsters run ArmyDetectorAction and army units MonsterDetectorAction, each checking
            // every 0.25; the army's detector also keeps hidden units and a last nearest distance
            // that starts at -1.
            var tree = new Parallel
            {
                Children =
                {
                    monster ? new ArmyDetectorAction { UnitData = units, CheckInterval = 0.25f } : new MonsterDetectorAction { UnitData = units, HiddenUnitData = new SharedUnitData(), LastNearestEnemyDistance = new SharedFloat { Value = -1f }, CheckInterval = 0.25f },
                    new Repeater { Child = move },
                    new Repeater
                    {
                        Child = new Sequence
                        {
                            Children =
                            {
                                reset,
                                new CanFireConditional { UnitData = units, disableReactionDelay = minion },
                                new FireAction { UnitData = units, IsFiring = firing, Rotation = rotation, FireOnce = true, Target = target, MovementDirection = movement }
                            }
                        }
                    },
                    input
                }
            };
            // For the minion, the follow action is inserted at index 1, after the detector and
            // before the move repeater, so the children run as detector, follow, move, fire,
            // input. It uses MaximumDistanceFromParent 5, DistanceFromParentToTeleport 30 and
            // DelayBetweenPathfinding 1.
            if (minion)
            {
                tree.Children.Insert(1, new Assets.Scripts.AI.Behaviors.Bug_Minion.BugMinionFollowParentAction { Target = spot, ReachedTargetTrigger = reached, DelayBetweenPathfinding = 1f, DistanceFromParentToTeleport = 30f, MaximumDistanceFromParent = 5f });
            }
            return tree;
        }
    }
}
