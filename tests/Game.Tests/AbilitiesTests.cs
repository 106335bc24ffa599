/*
 * Builds small scenes of units, abilities and targets under a simulated game server, then checks
 * how abilities deal damage, how cooldowns work and how a bot life condition behaves. Test objects
 * are created as inactive roots listed in _roots. Set writes their serialized private fields by
 * reflection, and each object is activated last. Cleanup destroys them. RunOnServer wraps a test
 * with server start-up, a fixed random seed and a teardown that clears the static unit lists, so
 * no test sees another's units. Recharge passes cooldown time by ticking an ability in fixed
 * steps.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Abilities;
using Assets.Scripts.Abilities;
using Assets.Scripts.Abilities.Simple_Attributes;
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Units.Army;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests
{
    public class AbilitiesTests : FreshProcess
    {
        /// <summary>
        /// Layer of every Target object; the area ability's damage mask is set to this layer alone.
        /// </summary>
        private const int TargetLayer = 9;

        /// <summary>
        /// Every root object a test creates, units included, for Cleanup to destroy; xUnit makes a
        /// new class instance per test, so the list starts empty each time.
        /// </summary>
        private readonly List<GameObject> _roots = new List<GameObject>();

        [Fact]
        public void AttributeFormulaOfTheSettingsIsEvaluatedForTheLevel()
        {
            // Settings: damage "{BASE}*(1+{LEVEL}*0.1)", cooldown "{BASE}/(1+{LEVEL}*0.1)".
            Assert.Equal(13f, AttributeFormulas.CalculateResult(10f, 3, SimpleAttributeType.Damage, AbilityType.Minigun), 3);
            // Level 3 gives the factor 1 + 3 × 0.1 = 1.3: damage 10 × 1.3 = 13 above, cooldown 10
            // / 1.3 ≈ 7.692 here, compared to 3 decimals.
            Assert.Equal(10f / 1.3f, AttributeFormulas.CalculateResult(10f, 3, SimpleAttributeType.Cooldown, AbilityType.Minigun), 3);
        }

        [Fact]
        public void ArmyAreaAbilityHitsInRangeOnceACooldownWithDoneModifierAndSparesBuildings()
        {
            RunOnServer(() =>
            {
                var mech = Unit<Mech>(UnitType.Mech, Vector3.zero);
                var ability = Ability<GenericAreaOfEffectDamageAbility>(mech, 5f, 1f);
                // The sphere cast finds only TargetLayer, the layer every Target sits on.
                Set(ability, "_damageMask", (LayerMask)(1 << TargetLayer));
                // With collider radius 0.5, near reaches 2.5 from the mech, inside the radius of
                // 5; far's nearest point is 7.5 away; building is inside too, so only its Building
                // component keeps it at full life.
                var near = Target(new Vector3(3f, 0f, 0f));
                var far = Target(new Vector3(8f, 0f, 0f));
                var building = Target(new Vector3(0f, 0f, 3f));
                building.gameObject.AddComponent<Building>();
                mech.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.DamageDone, 10f, 2f);
                PlayerLoop.RunFrame(0.02f);

                Assert.True(ability.TryActivate(true));
                // Army damage varies by ±10% around 10, doubled by the DamageDone modifier.
                Assert.InRange(100f - near.CurrentLife, 18f, 22f);
                // Exactly 80 would mean 2 × 10 with no variation; the seed set in RunOnServer
                // makes the roll repeat on every run.
                Assert.NotEqual(80f, near.CurrentLife);
                Assert.Equal(100f, far.CurrentLife);
                Assert.Equal(100f, building.CurrentLife);

                var lifeAfterFirstHit = near.CurrentLife;
                // Straight after a hit the 1 s cooldown is running, so activation fails and deals
                // no damage.
                Assert.False(ability.TryActivate(true));
                Assert.Equal(lifeAfterFirstHit, near.CurrentLife);
                // With a fixed step of 0.02 s, Recharge runs 50 ticks here, 1.0 s, which ends the
                // 1 s cooldown.
                Recharge(ability, 1.01f);
                Assert.True(ability.TryActivate(true));
                Assert.True(near.CurrentLife < lifeAfterFirstHit);
            });
        }

        [Fact]
        public void MonsterSwipeHitsInRangeOnceACooldownWithUpwardVariationAndHitsBuildings()
        {
            RunOnServer(() =>
            {
                var crawler = Unit<Crawler>(UnitType.Crawler, Vector3.zero);
                // The crawler's bite: a swipe of radius 2.5, 18 damage, a cooldown of 0.8 s.
                var ability = Object.Instantiate(Resources.Load<MonsterSwipeAbility>("Abilities/Bite"), crawler.transform, false);
                // Near is 1 from the crawler, inside the 2.5 radius; far's collider surface is 5.5
                // away; building, 1 away, loses life too, unlike in the army case.
                var near = Target(new Vector3(0f, 0f, 1f));
                var far = Target(new Vector3(0f, 0f, 6f));
                var building = Target(new Vector3(1f, 0f, 0f));
                building.gameObject.AddComponent<Building>();
                PlayerLoop.RunFrame(0.02f);

                Assert.True(ability.TryActivate(true));
                // Monster damage varies from 0% to +10% above 18.
                Assert.InRange(100f - near.CurrentLife, 18f, 19.8f);
                Assert.InRange(100f - building.CurrentLife, 18f, 19.8f);
                Assert.Equal(100f, far.CurrentLife);

                // With a 0.02 s step, 0.7 s gives 35 ticks, short of the 0.8 s cooldown; the
                // following 0.11 s gives 5 more (t = 0.01 … 0.09), 0.8 s in all, so the bite is
                // ready again.
                Recharge(ability, 0.7f);
                Assert.False(ability.TryActivate(true));
                Recharge(ability, 0.11f);
                Assert.True(ability.TryActivate(true));
                // One bite of 18 to 19.8 leaves at most 82, so less than 82 means the second bite
                // landed.
                Assert.True(near.CurrentLife < 82f);
            });
        }

        [Fact]
        public void BotLifeConditionSucceedsOnlyOnceTheUnitIsHurtBelowItsEscapeLife()
        {
            // Unit spawns only when a server is active, and no server is started in this test.
            var mech = Unit<Mech>(UnitType.Mech, Vector3.zero);
            // Half of the 100 life that Unit gives, so the condition needs life under 50.
            var conditional = new IsLifeBelowConditional { EscapeLifePercent = 0.5f };
            var tree = mech.gameObject.AddComponent<BehaviorTree>();
            tree.RootTask = conditional;
            PlayerLoop.RunFrame(0.02f);

            Assert.Equal(TaskStatus.Failure, conditional.OnUpdate());
            // 60 damage leaves 40 of 100, under half, so the condition now succeeds.
            mech.Damageable.Damage(60f);
            Assert.Equal(TaskStatus.Success, conditional.OnUpdate());
            Cleanup();
        }

        /// <summary>
        /// Makes this process act as the game server: NetworkServer listens,
        /// WelrenexNetworkManager.IsServer is set by reflection, Random is seeded with 1 and the
        /// managers that server units need are activated. The finally block undoes all of this even
        /// when an assert fails.
        /// </summary>
        private void RunOnServer(System.Action test)
        {
            var isServer = typeof(WelrenexNetworkManager).GetProperty(nameof(WelrenexNetworkManager.IsServer));
            UnityEngine.Random.InitState(1);
            // NetworkServer.active becomes true, which Unit checks before it spawns a unit.
            NetworkServer.Listen(7777);
            isServer.SetValue(null, true);
            // The game scene's network state manager, which server units record their lag-compensation snapshots with.
            Root(Vector3.zero).AddComponent<NetworkedPlayerStateManager>().gameObject.SetActive(true);
            // The network manager and monster spawn manager a monster's dynamic life scales with.
            var managers = Root(Vector3.zero);
            managers.AddComponent<WelrenexNetworkManager>();
            managers.AddComponent<NetworkIdentity>();
            managers.AddComponent<MonsterSpawnManager>();
            managers.SetActive(true);
            try
            {
                test();
            }
            finally
            {
                // The set-up undone; without clearing them, the static unit lists would still hold
                // this test's units when the next test starts.
                isServer.SetValue(null, false);
                NetworkServer.Shutdown();
                UnitManager.AllUnits.Clear();
                UnitManager.ArmyUnits.Clear();
                UnitManager.MonsterUnits.Clear();
                Cleanup();
            }
        }

        /// <summary>
        /// Destroys every root and the object of the DynamicVariableManager instance, which is not
        /// in _roots. A frame then runs, since Unity carries out Object.Destroy at the end of a
        /// frame.
        /// </summary>
        private void Cleanup()
        {
            foreach (var root in _roots)
            {
                Object.Destroy(root);
            }
            Object.Destroy(DynamicVariableManager.instance.gameObject);
            PlayerLoop.RunFrame(0.02f);
        }

        /// <summary>
        /// A unit from the game's prefab, with 100 life, spawned when a server runs.
        /// </summary>
        private T Unit<T>(UnitType type, Vector3 position) where T : BaseUnit
        {
            Host.HostScenes.RegisterAll();
            var go = Object.Instantiate(Resources.Load<GameObject>("Units/" + type), position, Quaternion.identity);
            _roots.Add(go);
            var unit = go.GetComponent<T>();
            // Army life of 100 whatever the prefab holds, so every life check in the tests starts
            // from 100.
            go.GetComponent<Damageable>().InitDynamicLife(UnitMetaType.Army, 100f);
            if (NetworkServer.active)
            {
                NetworkServer.Spawn(go);
            }
            return unit;
        }

        /// <summary>
        /// An ability under its unit, with a sphere cast of the given radius, a damage of 10 and the given cooldown.
        /// </summary>
        private static T Ability<T>(BaseUnit owner, float radius, float cooldown) where T : BaseAbility
        {
            var go = new GameObject(typeof(T).Name);
            // Kept inactive while its fields are set and activated last, so the components' Awake
            // and OnEnable, which Unity defers on an inactive object, see the set values.
            go.SetActive(false);
            go.transform.SetParent(owner.transform, false);
            var ability = go.AddComponent<T>();
            // Relies on adding T having also added PhysicsCastData and Cooldown; without them
            // GetComponent gives null and Set throws.
            Set(go.GetComponent<PhysicsCastData>(), "_sphereRadius", radius);
            Set(go.GetComponent<Cooldown>(), "_cooldownTime", cooldown);
            Set(ability, "_dynamicDamageAmount", new DynamicDamageAmount(UnitMetaType.Army, 10f));
            go.SetActive(true);
            return ability;
        }

        private Damageable Target(Vector3 position)
        {
            var go = Root(position);
            go.layer = TargetLayer;
            // The sphere casts find this 0.5 radius collider on TargetLayer.
            go.AddComponent<SphereCollider>().radius = 0.5f;
            var damageable = go.AddComponent<Damageable>();
            // Life of 100 through the serialized field, and no health bar.
            Set(damageable, "_dynamicLifeAmount", new DynamicDamageAmount(UnitMetaType.Army, 100f));
            Set(damageable, "_hasHealthBar", false);
            go.SetActive(true);
            return damageable;
        }

        private GameObject Root(Vector3 position)
        {
            var go = new GameObject();
            // Inactive so callers can add components and set fields before these start; each
            // caller activates the object itself.
            go.SetActive(false);
            go.transform.position = position;
            _roots.Add(go);
            return go;
        }

        /// <summary>
        /// The unit's fixed-step ticks for the given time.
        /// </summary>
        private static void Recharge(BaseAbility ability, float seconds)
        {
            // Starting at half a step keeps float error from adding or dropping a tick, so the
            // count is the number of whole steps in seconds; for example, 1.01 s at 0.02 s gives t
            // = 0.01 … 0.99, 50 ticks.
            for (var t = Time.fixedDeltaTime / 2f; t < seconds; t += Time.fixedDeltaTime)
            {
                ability.Tick(true);
            }
        }

        /// <summary>
        /// Sets a serialized field as the scene data would.
        /// </summary>
        private static void Set(object target, string field, object value)
        {
            // Walks up the base types, because a private field declared in a base class is not
            // found through the derived type; DeclaredOnly limits each step to that class's own
            // fields.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }
            // No class in the chain declares the field, so a renamed field fails the test here
            // instead of being left unset.
            throw new System.MissingFieldException(target.GetType().Name, field);
        }
    }
}
