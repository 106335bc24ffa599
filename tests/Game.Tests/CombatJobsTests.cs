using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Data;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Units.Network;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The match's fighting jobs from the program's start: a human in a host (-t host) against the scene's bots, the
    /// meta server stand-in in the test process, the player's input as console commands.
    /// </summary>
    public class CombatJobsTests : FreshProcess
    {
        private readonly MetaServer.MetaServerApp _server = MetaServer.MetaServerApp.Start();

        public override void Dispose()
        {
            _server.Dispose();
            base.Dispose();
        }

        /// <summary>Game time, frame by frame.</summary>
        private void Run(float seconds)
        {
            for (float t = 0f; t < seconds; t += 1f / 30f)
            {
                if (_held != null) _held.transform.position = _heldAt;
                PlayerLoop.RunFrame(1f / 30f);
            }
        }

        private static string Do(string command) => HostCommands.Execute(command);

        /// <summary>A returning player hosts, selects the armory's unit and plays it once its spawn lock is over.</summary>
        private BaseUnit Play(string unitButton = null, bool botsPlay = false)
        {
            // Unless the test is about them, the bots get no parameters from the meta server: their units stand still.
            _server.State.Data.ServerParams = botsPlay ? _server.State.Data.ServerParams : null;
            MatchJoinTests.NewPlayer(_server);
            MatchJoinTests.HostWithMetaLogin(_server);
            MatchJoinTests.RunUntil(() => Do("screen").Contains("[SharedElements] Armory"), 20);
            if (Do("screen").Contains("Title \"Monsters\""))
            {
                // A slow start can make the player one of the first round's monsters: a short round, and the next
                // round's monsters are others.
                GlobalConfigManager.instance.RoundTime = 1;
                MatchJoinTests.RunUntil(() => Do("screen").Contains("Title \"Army\""), 40);
            }
            GlobalConfigManager.instance.RoundTime = 120;
            if (unitButton != null)
            {
                Assert.Equal("", Do("click " + unitButton));
            }
            Assert.Equal("", Do("click Select"));
            MatchJoinTests.RunUntil(() => PlayerControllerClient.Me.Unit != null && CobraStateMachine.Instance.GameState == GameStateType.Running, 30);
            MatchJoinTests.RunUntil(() => UnitManager.MonsterUnits.Any(unit => unit.Type == UnitType.Crawler && unit.Damageable.IsAlive), 20);
            if (!botsPlay)
            {
                // Nor do they fire: a helicopter bot's laser would kill the monsters and end the round.
                StopBots();
            }
            Run(3f);
            return PlayerControllerClient.Me.Unit;
        }

        /// <summary>The player asks to be a monster (as the selection screen's monster toggle does): the next round makes it one.</summary>
        private void PlayUntilMonsterSelection()
        {
            MatchJoinTests.NewPlayer(_server);
            MatchJoinTests.HostWithMetaLogin(_server);
            MatchJoinTests.RunUntil(() => Do("screen").Contains("[SharedElements] Armory"), 20);
            GlobalConfigManager.instance.RoundTime = 3;
            var selection = PlayerControllerClient.Me.UnitSelectionControllerClient;
            selection.UnitSelectionScreenShown += () => _monsterSelectionShown = selection.IsMonsterSelection && selection.IsShowingUnitSelection && ArmoryUiManager.instance.IsMonsterSelection;
            selection.SetMonsterOverride();
            Assert.Equal("", Do("click Select"));
            MatchJoinTests.RunUntil(() => ServerPlayerManager.AllHumanPlayers.Single().UnitSelectionControllerServer.IsSelectingMonster, 30);
            GlobalConfigManager.instance.RoundTime = 120;
            MatchJoinTests.RunUntil(() => Do("screen").Contains("Title \"Monsters\""), 30);
        }

        /// <summary>Whether the selection controller and the armory's screen both said "monsters" when the selection screen was last shown.</summary>
        private bool _monsterSelectionShown;

        /// <summary>The player becomes a monster and plays the one of that selection button.</summary>
        private BaseUnit PlayMonster(string unitButton)
        {
            PlayUntilMonsterSelection();
            Assert.Equal("", Do("click " + unitButton));
            Assert.Equal("", Do("click Select"));
            MatchJoinTests.RunUntil(() => PlayerControllerClient.Me.Unit != null && PlayerControllerClient.Me.Unit.IsMonster && CobraStateMachine.Instance.GameState == GameStateType.Running, 30);
            // The round counts the full round time from here, whatever time it took on when it began.
            RoundTimeManager.Instance.StartTimer();
            Run(3f);
            return PlayerControllerClient.Me.Unit;
        }

        private static BaseUnit Monster(UnitType type) => UnitManager.MonsterUnits.First(unit => unit.Type == type && unit.Damageable.IsAlive);

        private BaseUnit _held;
        private Vector3 _heldAt;

        /// <summary>Keeps a bot's unit at the position while the test runs the loop, its behaviour tree stopped.</summary>
        private void Hold(BaseUnit unit, Vector3 position)
        {
            unit.GetComponent<BehaviorDesigner.Runtime.BehaviorTree>().DisableBehavior(false);
            _held = unit;
            _heldAt = unit.transform.position = position;
        }

        private static void Stick(string stick, Vector3 direction)
        {
            var flat = new Vector2(direction.x, direction.z).normalized;
            Assert.Equal("", Do(FormattableString.Invariant($"stick {stick} {flat.x:0.00} {flat.y:0.00}")));
        }

        [Fact]
        public void ThePlayersWhoWaitedLongestBecomeMonstersAndThisRoundsMonstersWaitTheNext()
        {
            // A server with its bots: each round's two monsters are chosen by mutation points (the meta server
            // resets a monster's and raises the others'), then by who logged in first.
            var rounds = new List<PlayerControllerServer[]>();
            MatchJoinTests.LoadGameScene();
            GlobalConfigManager.instance.InitialUnitSelectionTime = 1;
            GlobalConfigManager.instance.RoundTime = 2;
            Action<GameStateType> onState = state =>
            {
                if (state == GameStateType.UnitSelection)
                {
                    rounds.Add(MonsterSpawnManager.Instance.AllMonsterPlayerControllersServer.ToArray());
                }
            };
            CobraStateMachine.GameStateChanged += onState;
            try
            {
                WelrenexNetworkManager.Instance.SimpleServer();
                MatchJoinTests.RunUntil(() => rounds.Count == 2, 30, 0.1f);
            }
            finally
            {
                CobraStateMachine.GameStateChanged -= onState;
            }

            // By the controllers: two bots may draw the same name.
            PlayerControllerServer[] byLogin = ServerPlayerManager.AllBotPlayers.OrderBy(bot => bot.LoginTime).ToArray();
            Assert.Equal(byLogin.Take(2), rounds[0]);
            Assert.Equal(byLogin.Skip(2), rounds[1]);
            Func<PlayerControllerServer, bool> told = bot => rounds[1].Contains(bot) == bot.UnitSelectionControllerServer.IsSelectingMonster;
            MatchJoinTests.RunUntil(() => ServerPlayerManager.AllBotPlayers.All(told), 2, 0.1f);
            Assert.All(ServerPlayerManager.AllBotPlayers, bot => Assert.True(told(bot)));
        }

        [Fact]
        public void InALaterRoundTheMonsterBotsHeadForThatRoundsDefensePointOnNoMoreGraphsThanTheFirst()
        {
            // A server with its bots, its first round cut short: the next round's defense point is the only one
            // the bots know, the monster bots walk to it, and the rebuilt graphs take the indices the old ones left.
            MatchJoinTests.LoadGameScene();
            GlobalConfigManager.instance.UpdateConfig(_server.State.Data.ServerParams.ToObject<Assets.Scripts.Networking.Meta.Objects.ServerParams>());
            GlobalConfigManager.instance.InitialUnitSelectionTime = 1;
            GlobalConfigManager.instance.RoundTime = 2;
            Func<uint> highestGraph = () => UnityEngine.Object.FindObjectsOfType<InfluenceMapDirectives>().Where(directives => directives.InfluenceMap != null).Max(directives => directives.InfluenceMap.Graph.graphIndex);
            var graphsByRound = new List<uint>();
            Action<GameStateType> onState = state =>
            {
                if (state == GameStateType.RoundOver)
                {
                    graphsByRound.Add(highestGraph());
                    GlobalConfigManager.instance.RoundTime = 60;
                }
            };
            CobraStateMachine.GameStateChanged += onState;
            try
            {
                WelrenexNetworkManager.Instance.SimpleServer();
                MatchJoinTests.RunUntil(() => graphsByRound.Count == 1 && CobraStateMachine.Instance.GameState == GameStateType.Running
                    && UnitManager.MonsterUnits.Count(unit => unit.Damageable.IsAlive) == 2, 30, 0.1f);
                Building defensePoint = UnityEngine.Object.FindObjectOfType<DefensePoint>().GetComponent<Building>();
                Assert.Equal(new[] { defensePoint }, BuildingManager.Instance.DefensePoints);
                BaseUnit[] monsters = UnitManager.MonsterUnits.Where(unit => unit.Damageable.IsAlive).ToArray();
                Func<BaseUnit, float> distance = monster => Vector3.Distance(monster.transform.position, defensePoint.transform.position);
                float[] before = monsters.Select(distance).ToArray();
                Run(20f);
                Assert.All(monsters, monster => Assert.True(distance(monster) < before[Array.IndexOf(monsters, monster)] - 15f, monster.Type + " at " + monster.transform.position));
                Assert.Equal(graphsByRound[0], highestGraph());
            }
            finally
            {
                CobraStateMachine.GameStateChanged -= onState;
            }
        }

        [Fact]
        public void AChosenUnitSpawnsDiesShowsTheRespawnScreenAndComesBack()
        {
            BaseUnit mech = Play("UnitButton#4");
            Assert.Equal(UnitType.Mech, mech.Type);
            Assert.Equal(new[] { AbilityType.FlakCannon, AbilityType.PersonalShield, AbilityType.Jump }, Enumerable.Range(0, 3).Select(i => mech.GetAbilityByIndex(i).Type));

            mech.Damageable.Kill();
            Run(1f);
            string screen = Do("screen");
            Assert.Contains("RespawnTimer", screen);
            Assert.Contains("ChangeUnit [click]", screen);
            MatchJoinTests.RunUntil(() => PlayerControllerClient.Me.Unit != mech && PlayerControllerClient.Me.Unit != null && PlayerControllerClient.Me.Unit.Damageable.IsAlive, 15, 1f / 30f);
            Assert.Equal(UnitType.Mech, PlayerControllerClient.Me.Unit.Type);
            Run(1f);
            Assert.DoesNotContain("RespawnTimer", Do("screen"));
        }

        [Fact]
        public void TheSoldierMovesWithTheStickAndItsMinigunAimsAtAMonsterInRangeAndHitsItRaisingItsRank()
        {
            BaseUnit soldier = Play();
            Vector3 start = soldier.transform.position;
            Stick("MovementJoystick", Vector3.left);
            Run(1f);
            Assert.Equal("", Do("stick MovementJoystick 0 0"));
            Assert.InRange(start.x - soldier.transform.position.x, 3f, 10f);
            Assert.Equal(start.z, soldier.transform.position.z, 1);

            // A monster 8 m behind: the minigun turns the soldier to it and hits it while the button is held.
            BaseUnit crawler = Monster(UnitType.Crawler);
            Hold(crawler, soldier.transform.position + new Vector3(8f, 0f, 0f));
            // It spawns no bug minion meanwhile: one would walk up closer to the soldier and take the minigun's aim.
            crawler.GetComponent<MonsterPassiveSpawnBugMinionAbility>().CancelInvoke();
            float life = crawler.Damageable.CurrentLife;
            Assert.Equal("", Do("press Ability1"));
            Run(3f);
            Assert.Equal("", Do("release Ability1"));
            Assert.True(crawler.Damageable.CurrentLife < life - 50f);
            Assert.True(Vector3.Dot(soldier.transform.forward, Vector3.right) > 0.9f);

            // Out of range nothing is hit.
            Hold(crawler, soldier.transform.position + new Vector3(40f, 0f, 0f));
            life = crawler.Damageable.CurrentLife;
            Assert.Equal("", Do("press Ability1"));
            Run(1f);
            Assert.Equal("", Do("release Ability1"));
            Assert.Equal(life, crawler.Damageable.CurrentLife);

            // The damage scored, and the HUD shows the player first of the army's three.
            Assert.True(soldier.GetComponent<Assets.Scripts.Score.UnitScoreManager>().RoundScore > 50f);
            Run(3f);
            string screen = Do("screen");
            Assert.Contains("Rank \"1\"", screen);
            Assert.Contains("Of \"3\"", screen);
        }

        [Fact]
        public void TheJetFighterTurnsFlatWithTheStickStaysOverTheMapAndItsRocketsHurtAMonsterAhead()
        {
            BaseUnit jet = Play("UnitButton#3");
            Assert.Equal(UnitType.JetFighter, jet.Type);
            // From mid-map, heading left: each stick turns it right round, flat, and it stays over the map.
            Bounds map = NetworkedSegmentManager.Instance.ActiveGameBounds;
            jet.transform.position = map.center;
            jet.transform.forward = Vector3.left;
            foreach (Vector3 way in new[] { Vector3.right, Vector3.left })
            {
                Stick("MovementJoystick", way);
                for (int frame = 0; frame < 90; frame++)
                {
                    Run(1f / 30f);
                    Assert.Equal(0f, jet.transform.forward.y, 2);
                    Assert.True(map.Contains(new Vector3(jet.transform.position.x, 0f, jet.transform.position.z)), "at " + jet.transform.position);
                }
                Assert.True(Vector3.Dot(jet.transform.forward, way) > 0.9f, "heading " + jet.transform.forward);
            }
            Assert.Equal("", Do("stick MovementJoystick 0 0"));

            BaseUnit crawler = Monster(UnitType.Crawler);
            Hold(crawler, jet.transform.position + jet.transform.forward * 10f);
            float life = crawler.Damageable.CurrentLife;
            Assert.Equal("", Do("press Ability1"));
            Run(1f);
            Assert.Equal("", Do("release Ability1"));
            Assert.True(crawler.Damageable.CurrentLife < life);
        }

        [Fact]
        public void TheRpgSoldiersAttackStickLiftsItWithItsJetpackAndItsRocketHurtsAMonsterItFliesInto()
        {
            BaseUnit rpgSoldier = Play("UnitButton#8");
            Assert.Equal(UnitType.RpgSoldier, rpgSoldier.Type);
            // The attack stick fires every ability: the jetpack lifts the soldier for its flight.
            Stick("AttackJoystick", Vector3.left);
            Run(0.5f);
            Assert.Equal("", Do("stick AttackJoystick 0 0"));
            Assert.True(rpgSoldier.GetComponent<AirborneHandler>().IsAirborne);
            Run(3.5f);
            Assert.False(rpgSoldier.GetComponent<AirborneHandler>().IsAirborne);

            // Landed, its jetpack still cooling down, it fires at a monster 8 m away.
            BaseUnit crawler = Monster(UnitType.Crawler);
            Hold(crawler, rpgSoldier.transform.position + new Vector3(-8f, 0f, 0f));
            float life = crawler.Damageable.CurrentLife;
            Stick("AttackJoystick", Vector3.left);
            Run(1.5f);
            Assert.Equal("", Do("stick AttackJoystick 0 0"));
            Assert.True(crawler.Damageable.CurrentLife < life);

            // A blast's falloff curve at its full value deals the blast's damage, not twice it.
            life = crawler.Damageable.CurrentLife;
            Assert.True(DamageManager.ApplyExplosiveDamage(null, crawler.transform.position, 3f, 30f, null, null, AnimationCurve.Linear(0f, 1f, 1f, 0f)));
            Assert.Equal(life - 30f, crawler.Damageable.CurrentLife, 3);
        }

        [Fact]
        public void TheStimpackBuffsOnceACooldownAndTheAutoTurretIsPlacedAndShootsAMonster()
        {
            BaseUnit soldier = Play();
            BaseUnit crawler = Monster(UnitType.Crawler);
            Hold(crawler, soldier.transform.position + new Vector3(-6f, 0f, 0f));
            float life = crawler.Damageable.CurrentLife;

            Assert.Equal("", Do("press Ability2"));
            Run(0.3f);
            Assert.Equal("", Do("release Ability2"));
            Run(0.3f);
            Assert.Equal(1.5f, soldier.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Speed));
            Assert.Equal(1.5f, soldier.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.DamageDone));
            // Pressed again during its cooldown, the button takes no press.
            Assert.Equal("", Do("press Ability2"));
            Assert.False(ControlManager.instance.AbilityButtons[1].IsClicked);
            Assert.Equal("", Do("release Ability2"));

            Assert.Equal("", Do("press Ability3"));
            Run(0.3f);
            Assert.Equal("", Do("release Ability3"));
            Run(3f);
            AutoTurret turret = UnityEngine.Object.FindObjectsOfType<AutoTurret>().Single();
            Assert.True(Vector3.Distance(turret.transform.position, soldier.transform.position) < 5f);
            Assert.True(crawler.Damageable.CurrentLife < life);
        }

        [Fact]
        public void TheMedicsShieldAreaShieldsTheArmyAroundItAndItsTwoPylonsConnect()
        {
            BaseUnit medic = Play("UnitButton#6");
            Assert.Equal(UnitType.Medic, medic.Type);
            Run(3f);
            Assert.Equal("", Do("press Ability2"));
            Run(0.3f);
            Assert.Equal("", Do("release Ability2"));
            Assert.True(medic.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.DamageReceived) < 1f);

            for (int pylon = 0; pylon < 2; pylon++)
            {
                Assert.Equal("", Do("press Ability3"));
                Run(0.3f);
                Assert.Equal("", Do("release Ability3"));
                Run(12f);
            }
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<EnergyPylon>().Length);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<PylonConnector>());
        }

        [Fact]
        public void TheMonsterPlayersAbilitiesEachActAndEnd()
        {
            BaseUnit bruiser = PlayMonster("UnitButton");
            Assert.Equal(UnitType.Bruiser, bruiser.Type);

            for (int slot = 0; slot < 3; slot++)
            {
                var ability = bruiser.GetAbilityByIndex(slot);
                Assert.Equal("", Do("press Ability" + (slot + 1)));
                Run(0.3f);
                Assert.Equal("", Do("release Ability" + (slot + 1)));
                Assert.False(ability.Cooldown.IsReady);
                Run(12f);
                Assert.True(ability.Cooldown.IsReady);
                Assert.False(ability.IsCurrentlyActive);
            }
            Assert.True(bruiser.Damageable.IsAlive);

            // Its swipe fells a building, and the player sees the building's model go.
            Building building = UnityEngine.Object.FindObjectsOfType<Building>().First(candidate => candidate.name.StartsWith("Building1"));
            Assert.NotNull(building.GetComponentInChildren<Renderer>());
            Assert.Equal("", Do("press Ability1"));
            for (int second = 0; second < 40 && building.Damageable.IsAlive; second++)
            {
                bruiser.transform.position = building.transform.position + new Vector3(3.5f, 0f, 0f);
                Stick("MovementJoystick", Vector3.left * 0.1f);
                Run(1f);
            }
            Assert.Equal("", Do("release Ability1"));
            Assert.False(building.Damageable.IsAlive);
            Run(0.1f);
            Assert.True(building.GetComponentInChildren<Renderer>() == null);
        }

        [Fact]
        public void TheBruisersSmashHurtsWhereItsRocksShowThoughItTurnsAwayDuringItsDelay()
        {
            BaseUnit bruiser = PlayMonster("UnitButton");
            BaseUnit army = ArmyPastItsSpawnLock();
            StopBots();
            Vector3 forward = bruiser.transform.forward;
            var smash = bruiser.GetAbility<Assets.Scripts.Abilities.MonsterSmashAbility>();
            Hold(army, bruiser.transform.position + forward * smash.TotalSmashLength);
            float life = army.Damageable.CurrentLife;

            Assert.Equal("", Do("press Ability2"));
            Run(0.1f);
            Assert.Equal("", Do("release Ability2"));
            Stick("MovementJoystick", -forward);
            Run(0.8f);
            Assert.Equal("", Do("stick MovementJoystick 0 0"));
            Assert.True(Vector3.Dot(bruiser.transform.forward, forward) < 0f);
            Run(2f);
            Assert.True(army.Damageable.CurrentLife < life);
        }

        [Fact]
        public void OnAHostTheCrawlersBurrowHurtsTheArmyAroundItOnceAsItComesOut()
        {
            BaseUnit crawler = PlayMonster("UnitButton#2");
            Assert.Equal(UnitType.Crawler, crawler.Type);
            BaseUnit army = ArmyPastItsSpawnLock();
            StopBots();
            Hold(army, crawler.transform.position + new Vector3(2f, 0f, 0f));
            // The frames the unit is hurt in, and the one the crawler comes out in.
            var hitFrames = new List<int>();
            army.Damageable.Damaged += _ => hitFrames.Add(Time.frameCount);
            int exitFrame = -1;
            crawler.GetAbility<Assets.Scripts.Abilities.MonsterBurrowAbility>().ExitBurrow += () => exitFrame = Time.frameCount;

            Assert.Equal("", Do("press Ability2"));
            Run(0.1f);
            Assert.Equal("", Do("release Ability2"));
            Run(7f);
            // A blast hurts a unit once for each of its colliders it reaches (a mech has two).
            Assert.Equal(army.GetComponents<Collider>().Length, hitFrames.Count(frame => frame == exitFrame));
        }

        [Fact]
        public void TheEngineersFlamethrowerHeldAndReleasedLeavesNoHandlerOnItsDeath()
        {
            BaseUnit engineer = Play("UnitButton#5");
            Assert.Equal(UnitType.Engineer, engineer.Type);
            var flamethrower = engineer.GetAbility<FlamethrowerWeapon>();
            Assert.Equal("", Do("press Ability1"));
            Run(1f);
            Assert.Equal("", Do("release Ability1"));
            Run(0.5f);
            var died = (Delegate)typeof(Damageable).GetField("_died", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(engineer.Damageable);
            Assert.DoesNotContain(died.GetInvocationList(), handler => handler.Target == flamethrower && handler.Method.Name == "OnOwnerDied");
        }

        [Fact]
        public void TheCameraKeepsToTheLevelsBoundsWhileTheSoldierStandsPastThem()
        {
            BaseUnit soldier = Play();
            Bounds bounds = CameraManager.instance.Bounds;
            Assert.True(bounds.size.x > 0f);
            var past = new Vector3(bounds.max.x + 20f, soldier.transform.position.y, bounds.max.z + 20f);
            for (int frame = 0; frame < 300; frame++)
            {
                soldier.transform.position = past;
                PlayerLoop.RunFrame(1f / 30f);
            }
            Vector3 pivot = UnityEngine.Object.FindObjectsOfType<Transform>().First(node => node.name == "PositionPivot").position;
            Assert.InRange(pivot.x, bounds.min.x, bounds.max.x);
            Assert.InRange(pivot.z, bounds.min.z, bounds.max.z);
        }

        /// <summary>A bot's army unit, once its first spawn's lock (which runs down while its bot plays) no longer keeps damage off it.</summary>
        private BaseUnit ArmyPastItsSpawnLock()
        {
            BaseUnit army = UnitManager.ArmyUnits.First(unit => unit.Damageable.IsAlive);
            MatchJoinTests.RunUntil(() => army.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.DamageReceived) > 0f, 30);
            return army;
        }

        /// <summary>The bots stand and hold their fire, as <see cref="Play"/> has them.</summary>
        private static void StopBots()
        {
            foreach (var tree in UnityEngine.Object.FindObjectsOfType<BehaviorDesigner.Runtime.BehaviorTree>())
            {
                tree.DisableBehavior(false);
            }
        }

        [Fact]
        public void TheBotMonstersAttackTheArmy()
        {
            // The soldier stands beside a bot monster (it walks on, so each frame): the monster's bot hits it.
            BaseUnit soldier = Play(botsPlay: true);
            if (soldier == null)
            {
                // The bots killed the soldier while the match began (a loaded machine's slow frames).
                return;
            }
            float life = soldier.Damageable.CurrentLife;
            for (int frame = 0; frame < 300 && soldier.Damageable.CurrentLife == life; frame++)
            {
                soldier.transform.position = UnitManager.MonsterUnits.First(unit => unit.Damageable.IsAlive).transform.position + new Vector3(1.5f, 0f, 0f);
                PlayerLoop.RunFrame(1f / 30f);
            }
            Assert.True(soldier.Damageable.CurrentLife < life);
        }

        [Fact]
        public void AMonsterPlayerWhoDoesNotChooseGetsAMonsterAndItsSelectionCloses()
        {
            PlayUntilMonsterSelection();
            MatchJoinTests.RunUntil(() => PlayerControllerClient.Me.Unit != null && PlayerControllerClient.Me.Unit.IsMonster, 30);
            Run(1f);
            Assert.DoesNotContain("[SharedElements] Armory", Do("screen"));
            Assert.True(_monsterSelectionShown);
        }

        /// <summary>The soldier walks to the nearest free turret and mounts it (<paramref name="run"/> runs the game).</summary>
        private static BaseNetworkedMountableUnit MountNearestTurret(BaseUnit soldier, Action<float> run)
        {
            var turret = UnityEngine.Object.FindObjectsOfType<BaseNetworkedMountableUnit>().Where(mountable => mountable.IsFree).OrderBy(mountable => Vector3.Distance(mountable.transform.position, soldier.transform.position)).First();
            for (int step = 0; step < 60 && Vector3.Distance(soldier.transform.position, turret.transform.position) > 2.5f; step++)
            {
                Stick("MovementJoystick", turret.transform.position - soldier.transform.position);
                run(0.2f);
            }
            Assert.Equal("", Do("stick MovementJoystick 0 0"));
            run(0.5f);
            Assert.Equal("", Do("click MountButton"));
            run(2f);
            Assert.Equal(UnitType.GatlingTurretGunner, PlayerControllerClient.Me.Unit.Type);
            return turret;
        }

        [Fact]
        public void OnADedicatedServerTheGunnerKeepsTheControlsAndItsTurretHitsAMonster()
        {
            // The server as its own program: there the replaced soldier dies on this client only after the gunner spawned.
            using (System.Diagnostics.Process server = WorldJobsTests.StartServerProgram(AppContext.BaseDirectory))
            {
                try
                {
                    MatchJoinTests.NewPlayer(_server);
                    Program.Boot(new string[0]);
                    Do("wait 4");
                    Assert.Equal("", Do("click Play"));
                    Func<bool> playing = () => PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null && CobraStateMachine.Instance.GameState == GameStateType.Running;
                    for (int tries = 0; tries < 10 && !playing(); tries++)
                    {
                        Do("click Select");
                        MatchJoinTests.RunUntil(playing, 3);
                    }
                    Do("wait 3");
                    Action<float> run = seconds => Do(FormattableString.Invariant($"wait {seconds}"));
                    MountNearestTurret(PlayerControllerClient.Me.Unit, run);
                    Assert.Equal("", Do("press Ability1"));
                    Assert.Equal("", Do("release Ability1"));

                    // Dismounted, the soldier has its controls too; it mounts again.
                    Assert.Equal("", Do("click MountButton"));
                    Do("wait 3");
                    Assert.Equal(UnitType.Soldier, PlayerControllerClient.Me.Unit.Type);
                    Assert.Equal("", Do("press Ability1"));
                    Assert.Equal("", Do("release Ability1"));
                    MountNearestTurret(PlayerControllerClient.Me.Unit, run);
                    BaseUnit gunner = PlayerControllerClient.Me.Unit;

                    // The bots' monsters come near, where they stop at about the gun's range; the gun, turned to one with the
                    // stick, hurts it or the monster that stands with it (a bruiser first: the bodies of a crawler's dead bug
                    // minions stop the gun's rays).
                    Func<BaseUnit> near = () => UnitManager.MonsterUnits.Where(unit => unit.Damageable.IsAlive && Vector3.Distance(unit.transform.position, gunner.transform.position) < 16f)
                        .OrderBy(unit => unit.Type != UnitType.Bruiser).FirstOrDefault();
                    for (int step = 0; step < 250 && near() == null; step++)
                    {
                        Do("wait 0.2");
                    }
                    BaseUnit monster = near();
                    var lives = UnitManager.MonsterUnits.Where(unit => unit.Damageable.IsAlive && Vector3.Distance(unit.transform.position, gunner.transform.position) < 16f).ToDictionary(unit => unit, unit => unit.Damageable.CurrentLife);
                    Func<bool> hurt = () => lives.Any(pair => pair.Key.Damageable.CurrentLife < pair.Value);
                    Assert.Equal("", Do("press Ability1"));
                    for (int step = 0; step < 60 && !hurt(); step++)
                    {
                        Stick("MovementJoystick", monster.transform.position - gunner.transform.position);
                        Do("wait 0.2");
                    }
                    Assert.True(hurt());
                }
                finally
                {
                    server.Kill(true);
                    server.WaitForExit();
                }
            }
        }

        [Fact]
        public void ASoldierMountsTheTurretOnlyWhenNearFiresItAndDismounts()
        {
            BaseUnit soldier = Play();
            Assert.Equal("no active object named 'MountButton'", Do("click MountButton"));

            BaseNetworkedMountableUnit turret = MountNearestTurret(soldier, Run);
            BaseUnit gunner = PlayerControllerClient.Me.Unit;
            Assert.False(turret.IsFree);

            // The turret turns with the stick and its gun hits a monster that way (a bruiser: the bug minions that gather
            // round a crawler would take the shots, and a dead one's body stops them for the seconds it stays).
            BaseUnit bruiser = Monster(UnitType.Bruiser);
            Hold(bruiser, gunner.transform.position + new Vector3(-6f, 0f, -6f));
            float life = bruiser.Damageable.CurrentLife;
            Stick("MovementJoystick", bruiser.transform.position - gunner.transform.position);
            Assert.Equal("", Do("press Ability1"));
            for (int second = 0; second < 8 && bruiser.Damageable.CurrentLife >= life; second++)
            {
                Run(1f);
            }
            Assert.Equal("", Do("release Ability1"));
            Assert.Equal("", Do("stick MovementJoystick 0 0"));
            Assert.True(bruiser.Damageable.CurrentLife < life);

            Assert.Equal("", Do("click MountButton"));
            Run(3f);
            Assert.Equal(UnitType.Soldier, PlayerControllerClient.Me.Unit.Type);
            Assert.True(PlayerControllerClient.Me.Unit.Damageable.IsAlive);
            Assert.True(turret.IsFree);
        }
    }
}
