using System;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.World;
using Host;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The match's world as the program runs it: bots in the players' places, the city's objectives, the
    /// segment, the HUD and the server's analytics, in the host's game scene with the meta server stand-in.
    /// </summary>
    public class WorldJobsTests : FreshProcess
    {
        private readonly MetaServer.MetaServerApp _server = MetaServer.MetaServerApp.Start();
        /// <summary>
        /// Read before any test body runs, so it holds the value that was in place before this
        /// test. Two tests set MonsterOverride to true, and Dispose restores this value afterwards.
        /// </summary>
        private readonly bool _monsterOverride = StaticConfigurationManager.ClientConfiguration.MonsterOverride;

        public override void Dispose()
        {
            // The server is stopped and the setting restored before the base class's own cleanup
            // runs.
            _server.Dispose();
            StaticConfigurationManager.ClientConfiguration.MonsterOverride = _monsterOverride;
            base.Dispose();
        }

        [Fact]
        public void AHumanMonsterWhoLeavesMidRoundIsTakenOverByABotThatKeepsItsMonster()
        {
            // The player asks to play a monster next round (the armory's toggle with monster override on).
            StaticConfigurationManager.ClientConfiguration.MonsterOverride = true;
            MatchJoinTests.NewPlayer(_server);
            MatchJoinTests.HostWithMetaLogin(_server);
            MatchJoinTests.RunUntil(() => HostCommands.Execute("screen").Contains("[SharedElements] Armory"), 20);
            // A 2 s unit selection and a 3 s round make the first round end quickly. The next
            // round's selection then offers the Bruiser within the 30 s wait. RoundTime is raised
            // back to 60 before that round starts, so it is still running when the connection
            // drops.
            GlobalConfigManager.instance.InitialUnitSelectionTime = 2;
            GlobalConfigManager.instance.RoundTime = 3;
            Assert.Equal("", HostCommands.Execute("click MonsterOverride"));
            Assert.Equal("", HostCommands.Execute("click Select"));
            // Single() requires exactly one human here. The controller is kept in a local because,
            // once it turns into a bot, the checks below must still find the same object.
            PlayerControllerServer human = ServerPlayerManager.AllHumanPlayers.Single();
            MatchJoinTests.RunUntil(() => HostCommands.Execute("screen").Contains("UnitButton(Clone) [click] \"Bruiser\""), 30);
            GlobalConfigManager.instance.RoundTime = 60;
            Assert.Equal("", HostCommands.Execute("click Select"));
            MatchJoinTests.RunUntil(() => human.Unit != null && CobraStateMachine.Instance.GameState == GameStateType.Running, 20);
            BaseUnit monster = human.Unit;
            Assert.True(monster.IsMonster);

            // The player's connection drops mid-round: a bot takes the human's controller and its monster.
            WelrenexNetworkManager.Instance.client.Disconnect();
            // The condition is never true, so the game simply runs for the full second while the
            // server handles the lost connection.
            MatchJoinTests.RunUntil(() => false, 1);

            Assert.True(human != null && human.IsBot);
            Assert.Same(monster, human.Unit);
            Assert.True(monster.Damageable.IsAlive);
            Assert.Contains(human, ServerPlayerManager.AllBotPlayers);
        }

        [Fact]
        public void AMonsterAloneOnACapturePointCapturesItWhileAnArmyUnitThereStallsItAndTheCitysPortalAndBuildingsFall()
        {
            // A dedicated server in the game scene with its bots and the city of the first segment; the army bots
            // play soldiers (air units fly over a capture point and never stall it).
            MatchJoinTests.LoadGameScene();
            GlobalConfigManager.instance.InitialUnitSelectionTime = 1;
            // Clears the GameDirector's private _randomizeBots field through reflection, which is
            // how the army bots come to play soldiers. If the field is renamed, GetField returns
            // null and this line throws a NullReferenceException.
            typeof(GameDirector).GetField("_randomizeBots", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(GameDirector.Instance, false);
            WelrenexNetworkManager.Instance.SimpleServer();
            // Evaluated afresh on each call, so bots whose units spawn or change later are
            // included. Bots without a unit are skipped, and the wait below ends once four units
            // exist.
            Func<BaseUnit[]> units = () => ServerPlayerManager.AllBotPlayers.Select(bot => bot.Unit).Where(unit => unit != null).ToArray();
            MatchJoinTests.RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.Running && units().Length == 4, 20, 0.1f);
            var point = UnityEngine.Object.FindObjectOfType<CapturePoint>();
            var captured = 0;
            point.Captured += capturePoint => captured++;
            BaseUnit monster = units().First(unit => unit.IsMonster);
            BaseUnit army = units().First(unit => unit.IsArmy);

            // A monster and an army unit on the point: contested, no progress. The bots walk on, so each frame puts
            // the monsters on the point and the army there or 30 m off it.
            Func<bool, bool> place = armyOn =>
            {
                foreach (BaseUnit unit in units())
                {
                    // Monsters are always placed on the point itself. With armyOn true, only the
                    // chosen army unit joins them and every other army unit goes 30 m along x.
                    // With armyOn false, all army units go 30 m off.
                    unit.transform.position = point.transform.position + (unit.IsMonster || (armyOn && unit == army) ? Vector3.zero : new Vector3(30f, 0f, 0f));
                }
                return captured > 0;
            };
            // The "&& false" keeps the wait from ending early, while place still re-pins the units
            // at every check. The loop therefore runs the whole 0.5 s with the point contested.
            MatchJoinTests.RunUntil(() => place(true) && false, 0.5f, 0.1f);
            Assert.True(point.Network_isContestedSyncVar);
            Assert.Equal(0f, point.Network_currentCaptureTimeSyncVar);

            // The army unit leaves: the monster alone captures the point in its capture time (10 s).
            float start = Time.time;
            // Ends on the first Captured event, with units re-pinned each check. The 20 s cap is
            // twice the capture time.
            MatchJoinTests.RunUntil(() => place(false), 20, 0.1f);
            Assert.Equal(1, captured);
            // A capture time of 10 s is expected. The range from 9.9 to 11 s leaves room for the
            // 0.1 s steps and the frame on which the capture is noticed.
            Assert.InRange(Time.time - start, 9.9f, 11f);
            Assert.False(point.enabled);

            // The monster side's barricade (the portal) and a building fall to damage.
            Assert.Single(PortalsManager.Instance.AvailablePortals);
            Assert.True(PortalsManager.Instance.AvailablePortals[0].Building.Damageable.Damage(1000f, false, AbilityType.None, monster));
            Building building = UnityEngine.Object.FindObjectsOfType<Building>().First(candidate => candidate.name.StartsWith("Building1"));
            building.Damageable.Damage(1000f, false, AbilityType.None, monster);
            // One frame lets the game act on both kills before the portal list and the building's
            // state are checked.
            PlayerLoop.RunFrame(0.1f);
            Assert.Empty(PortalsManager.Instance.AvailablePortals);
            Assert.False(building.Damageable.IsAlive);
        }

        [Fact]
        public void TheLevelDesignToolListsTheSegmentsAndItsHostButtonStartsAServerThatSpawnsTheChosenOne()
        {
            // The tool's scene as --segment-spawner opens it; SegmentManager's state resets only when the game scene goes, so the test clears it.
            Program.Boot(new[] { "--segment-spawner" });
            try
            {
                // The expected text ends with ", " after Segment_3, so the dropdown must list at
                // least a fourth segment after the first three.
                MatchJoinTests.RunUntil(() => HostCommands.Execute("screen").Contains("Segments \"Segment_1\" [choose: Segment_1, Segment_2, Segment_3, "), 5);
                Assert.Equal("", HostCommands.Execute("choose Segments Segment_2"));
                Assert.Equal("", HostCommands.Execute("click Host"));
                MatchJoinTests.RunUntil(() => UnityEngine.Object.FindObjectsOfType<Cell>().Length > 0, 5);

                Assert.True(NetworkServer.active);
                Assert.Equal("Segment_2", SegmentManager.CurrentSegmentName);
                Assert.Contains("City Block 2", UnityEngine.Object.FindObjectsOfType<Cell>().Select(cell => cell.transform.parent.name));
            }
            finally
            {
                // Runs even when an assertion fails, so Segment_2 does not linger in
                // SegmentManager for later tests in this process.
                SegmentManager.DestroyAllSegments();
            }
        }

        [Fact]
        public void InARunningRoundTheHudShowsTheRoundTimerTheSegmentsMiniMapAndAFallenMonstersAnnouncement()
        {
            MatchJoinTests.NewPlayer(_server);
            MatchJoinTests.HostWithMetaLogin(_server);
            MatchJoinTests.RunUntil(() => HostCommands.Execute("screen").Contains("[SharedElements] Armory"), 20);
            GlobalConfigManager.instance.InitialUnitSelectionTime = 2;
            Assert.Equal("", HostCommands.Execute("click Select"));
            // Filled inside the wait's condition, so after the wait it holds the two living
            // monsters from the check that passed.
            BaseUnit[] monsters = null;
            MatchJoinTests.RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.Running
                && (monsters = UnitManager.MonsterUnits.Where(unit => unit.Damageable.IsAlive).ToArray()).Length == 2, 20);

            // The round's clock, and the first segment's map with the city's objectives marked on it.
            HostCommands.Execute("wait 1");
            // One second after waiting, the timer must read between 00:50 and 00:59.
            Assert.Matches("RoundTimer \"00:5[0-9]\"", HostCommands.Execute("screen"));
            var miniMap = UnityEngine.Object.FindObjectOfType<Assets.Scripts.UI.MiniMap.MiniMapUi>();
            Assert.Equal("Segment_1", miniMap.transform.Find("SegmentMap").GetComponent<UnityEngine.UI.Image>().sprite.name);
            Assert.Contains(miniMap.GetComponentsInChildren<UI.MiniMap.MiniMapCapturePointIndicator>(), indicator => indicator.gameObject.activeSelf);

            // A monster falls: the banner tells every player.
            monsters[0].Damageable.Kill();
            HostCommands.Execute("wait 1.5");
            // The screen dump shows the banner's newline as the two characters backslash and n.
            // For a Bruiser, for example, the expected text is "BRUISER
            // MONSTER\n<size=65>DEFEATED</size>".
            Assert.Contains("Announcement \"" + monsters[0].Type.ToString().ToUpper() + " MONSTER\\n<size=65>DEFEATED</size>\"", HostCommands.Execute("screen"));
            Assert.Single(CapturePointManager.CapturePoints);

            // The defense point falls while the banner shows; back in the round, the next fallen monster's banner shows.
            DefensePoint.Instance.GetComponent<Damageable>().Kill();
            // Killing the defense point ends the round. The wait reassigns monsters from the next
            // round, once that round is running with two living monsters again.
            MatchJoinTests.RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.Running
                && (monsters = UnitManager.MonsterUnits.Where(unit => unit.Damageable.IsAlive).ToArray()).Length == 2, 30);
            monsters[0].Damageable.Kill();
            HostCommands.Execute("wait 1.5");
            // This time the banner is checked by its visibility (CanvasGroup alpha above 0.5)
            // rather than by its text.
            Assert.True(UnityEngine.Object.FindObjectOfType<InGameAnnouncement>().GetComponent<CanvasGroup>().alpha > 0.5f);
        }

        /// <summary>The dedicated server as its own program (Host.dll -t server in <paramref name="directory"/>), once it has built its segment.</summary>
        internal static System.Diagnostics.Process StartServerProgram(string directory, System.Collections.Generic.List<string> output = null)
        {
            // Runs "dotnet Host.dll -t server" in the given directory and redirects its output and
            // error streams so they can be read here.
            var start = new System.Diagnostics.ProcessStartInfo("dotnet", "Host.dll -t server")
            {
                WorkingDirectory = directory, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            System.Diagnostics.Process server = System.Diagnostics.Process.Start(start);
            var listening = new System.Threading.ManualResetEventSlim();
            // The server counts as ready on its first stdout line containing "Segment_1". Every
            // line is also copied to output under a lock, because this handler runs on another
            // thread and the client's log callback may add to the same list. The null Data sent at
            // the end of the stream is recorded as a bare "server: " line.
            server.OutputDataReceived += (sender, line) => { if (line.Data != null && line.Data.Contains("Segment_1")) listening.Set(); if (output != null) lock (output) output.Add("server: " + line.Data); };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            // The server gets up to 30 s to become ready. On a timeout its whole process tree is
            // killed before the assertion fails, so no server is left running. On success the
            // caller owns the process and must end it.
            bool started = listening.Wait(30000);
            if (!started) server.Kill(true);
            Assert.True(started);
            return server;
        }

        /// <summary>A copy of this build whose settings turn DebugMode on (the in-game debug panel), for a server program.</summary>
        internal static string DebugModeCopy()
        {
            // A new, uniquely named temporary folder receives every file under the build folder,
            // with the same relative paths. Because the folder starts empty, File.Copy never meets
            // an existing file.
            string directory = System.IO.Directory.CreateTempSubdirectory().FullName;
            foreach (string file in System.IO.Directory.GetFiles(AppContext.BaseDirectory, "*", System.IO.SearchOption.AllDirectories))
            {
                string copy = System.IO.Path.Combine(directory, System.IO.Path.GetRelativePath(AppContext.BaseDirectory, file));
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(copy));
                System.IO.File.Copy(file, copy);
            }
            string settings = System.IO.Path.Combine(directory, "settings.json");
            // A plain text replacement, so it only takes effect where settings.json holds exactly
            // "DebugMode": false with that spacing.
            System.IO.File.WriteAllText(settings, System.IO.File.ReadAllText(settings).Replace("\"DebugMode\": false", "\"DebugMode\": true"));
            return directory;
        }

        [Fact]
        public void OnADedicatedServerTheNextRoundsPortalAloneStandsAndAMonsterPlayersSwipeFellsItOnTheClientWithItsBanner()
        {
            StaticConfigurationManager.ClientConfiguration.MonsterOverride = true;
            // The client's DebugMode is saved here and restored in the finally block. It is turned
            // on so the debug panel and its OpenDebugPanel and KillMonsters buttons can be
            // clicked.
            bool debugMode = StaticConfigurationManager.SharedConfiguration.DebugMode;
            StaticConfigurationManager.SharedConfiguration.DebugMode = true;
            _server.State.Data.ServerParams["UnitSelectionTime"] = 3;
            _server.State.Data.ServerParams["RoundOverTime"] = 3;
            using (System.Diagnostics.Process server = StartServerProgram(DebugModeCopy()))
            {
                try
                {
                    MatchJoinTests.NewPlayer(_server);
                    Program.Boot(new string[0]);
                    HostCommands.Execute("wait 4");
                    Assert.Equal("", HostCommands.Execute("click Play"));
                    MatchJoinTests.RunUntil(() => HostCommands.Execute("screen").Contains("MonsterOverride"), 30);
                    Assert.Equal("", HostCommands.Execute("click MonsterOverride"));
                    Func<bool> playing = () => PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null && CobraStateMachine.Instance.GameState == GameStateType.Running;
                    // Clicks Select up to ten times, giving each click up to 3 s, until the player
                    // has a unit in a running round.
                    for (int tries = 0; tries < 10 && !playing(); tries++)
                    {
                        HostCommands.Execute("click Select");
                        MatchJoinTests.RunUntil(playing, 3);
                    }
                    HostCommands.Execute("click OpenDebugPanel");
                    // Repeats KillMonsters, waiting up to 2 s each time, until the round leaves
                    // the Running state. There are at most ten tries.
                    for (int tries = 0; tries < 10 && CobraStateMachine.Instance.GameState == GameStateType.Running; tries++)
                    {
                        HostCommands.Execute("click KillMonsters");
                        MatchJoinTests.RunUntil(() => CobraStateMachine.Instance.GameState != GameStateType.Running, 2);
                    }

                    // The next round the player is a monster; the last round's portal went with its segment.
                    MatchJoinTests.RunUntil(() => playing() && PlayerControllerClient.Me.Unit.IsMonster, 40);
                    HostCommands.Execute("wait 1");
                    BaseUnit monster = PlayerControllerClient.Me.Unit;
                    Portal portal = UnityEngine.Object.FindObjectsOfType<Portal>().Single();
                    // Re-aims the stick every 0.2 s, because the unit's position changes as it
                    // moves. It stops within 4.5 m of the portal or after 60 steps, which is about
                    // 12 s of waiting.
                    for (int step = 0; step < 60 && Vector3.Distance(monster.transform.position, portal.transform.position) > 4.5f; step++)
                    {
                        Vector3 way = (portal.transform.position - monster.transform.position).normalized;
                        // Invariant formatting keeps a point as the decimal separator, whatever
                        // the current culture. Each axis is given with two decimals.
                        HostCommands.Execute(FormattableString.Invariant($"stick MovementJoystick {way.x:0.00} {way.z:0.00}"));
                        HostCommands.Execute("wait 0.2");
                    }
                    Assert.Equal("", HostCommands.Execute("stick MovementJoystick 0 0"));
                    Assert.Equal("", HostCommands.Execute("press Ability1"));
                    const string banner = "Announcement \"1st BARRICADE\\n<size=65>DESTROYED</size>\"";
                    MatchJoinTests.RunUntil(() => HostCommands.Execute("screen").Contains(banner), 25);
                    // The banner can show before the client's copy of the building reports its
                    // death, so the test allows up to 2 s more.
                    MatchJoinTests.RunUntil(() => !portal.Building.Damageable.IsAlive, 2);

                    Assert.Contains(banner, HostCommands.Execute("screen"));
                    Assert.False(portal.Building.Damageable.IsAlive);
                }
                finally
                {
                    // Kill(true) ends the server's whole process tree, and WaitForExit makes sure
                    // it has exited before the using block disposes the Process object.
                    StaticConfigurationManager.SharedConfiguration.DebugMode = debugMode;
                    server.Kill(true);
                    server.WaitForExit();
                }
            }
        }

        [Fact]
        public void TheCitySegmentTheDedicatedServerProgramSpawnsIsBuiltOnAClientThatJoinsIt()
        {
            // The dedicated server as its own program, beside this one (the client), at the shipped meta server.
            var log = new System.Collections.Generic.List<string>();
            // Client log lines go into the same list as the server's output, so a failure message
            // shows both programs' logs interleaved. The lock is needed because the server's lines
            // are added from another thread.
            Application.LogCallback onLog = (condition, stackTrace, type) => { lock (log) log.Add("client: " + condition); };
            Application.logMessageReceived += onLog;
            using (System.Diagnostics.Process server = StartServerProgram(AppContext.BaseDirectory, log))
            {
                try
                {
                    MatchJoinTests.NewPlayer(_server);
                    Program.Boot(new string[0]);
                    HostCommands.Execute("wait 4");
                    Assert.Equal("", HostCommands.Execute("click Play"));
                    MatchJoinTests.RunUntil(() => UnityEngine.Object.FindObjectsOfType<Building>().Any(building => building.name.StartsWith("Building1"))
                        && UnityEngine.Object.FindObjectOfType<CapturePoint>() != null, 30);
                    // If no segment was set, the failure message carries the last 60 log lines and
                    // the current screen dump.
                    lock (log) Assert.True(SegmentManager.CurrentSegmentName != null, string.Join("\n", log.TakeLast(60)) + "\n" + HostCommands.Execute("screen"));

                    // The client, no server, holds the segment's city: its own buildings and the server's capture point.
                    Assert.False(WelrenexNetworkManager.IsServer);
                    Assert.Equal("Segment_1", Assets.Scripts.Managers.SegmentManager.CurrentSegmentName);
                    HostCommands.Execute("wait 1");
                    var miniMap = UnityEngine.Object.FindObjectOfType<Assets.Scripts.UI.MiniMap.MiniMapUi>();
                    // The null-conditional keeps a missing sprite from throwing, so the check
                    // fails on the name comparison instead.
                    Assert.Equal("Segment_1", miniMap.transform.Find("SegmentMap").GetComponent<UnityEngine.UI.Image>().sprite?.name);

                    // The player's unit, killed on the server (the RESPAWN button), dies on the client: its health reaches it.
                    Func<bool> playing = () => PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null;
                    for (int tries = 0; tries < 10 && !playing(); tries++)
                    {
                        HostCommands.Execute("click Select");
                        MatchJoinTests.RunUntil(playing, 3);
                    }
                    BaseUnit unit = PlayerControllerClient.Me.Unit;
                    Assert.Equal("", HostCommands.Execute("click Suicide"));
                    MatchJoinTests.RunUntil(() => !unit.Damageable.IsAlive, 5);
                    Assert.False(unit.Damageable.IsAlive);
                }
                finally
                {
                    // The callback is detached before the server is stopped, so no later logging
                    // adds to this test's list.
                    Application.logMessageReceived -= onLog;
                    server.Kill(true);
                    server.WaitForExit();
                }
            }
        }

        [Fact]
        public void WithAnalyticsOnTheServerSendsTheRoundsStartAndEndAndThePlayersUnitResultWhenTheRoundEnds()
        {
            var config = StaticConfigurationManager.SharedConfiguration;
            bool analytics = config.AnalyticsEnabled;
            var events = new System.Collections.Generic.List<string>();
            // Keeps only the server round events and unit events, as logged by the analytics code.
            Application.LogCallback onLog = (condition, stackTrace, type) => { if (condition.StartsWith("Analytics event Server_") || condition.StartsWith("Analytics event Unit_")) events.Add(condition); };
            config.AnalyticsEnabled = true;
            Application.logMessageReceived += onLog;
            try
            {
                MetaServer.Player player = MatchJoinTests.NewPlayer(_server);
                MatchJoinTests.HostWithMetaLogin(_server);
                MatchJoinTests.RunUntil(() => HostCommands.Execute("screen").Contains("[SharedElements] Armory"), 20);
                GlobalConfigManager.instance.InitialUnitSelectionTime = 2;
                GlobalConfigManager.instance.RoundTime = 3;
                Assert.Equal("", HostCommands.Execute("click Select"));
                // Waits for three such events, then requires them in this order: round start,
                // round end, then the unit's result.
                MatchJoinTests.RunUntil(() => events.Count >= 3, 30);

                Assert.StartsWith("Analytics event Server_Round_Start: ", events[0]);
                // One human player plus four bots took part in the round.
                Assert.Contains("\"PlayersInRound\":1,\"BotsInRound\":4", events[0]);
                Assert.StartsWith("Analytics event Server_Round_End: ", events[1]);
                // With a 3 s round and no one acting, the round end must name the Army as the
                // winner.
                Assert.Contains("\"WinningTeam\":\"Army\"", events[1]);
                Assert.StartsWith("Analytics event Unit_Round_End: ", events[2]);
                Assert.Contains("\"UnitType\":\"Soldier\"", events[2]);
                Assert.Contains("\"PlayerId\":\"" + player.PublicId + "\"", events[2]);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                config.AnalyticsEnabled = analytics;
            }
        }
    }
}
