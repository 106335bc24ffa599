using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Host;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A match in the host's game scene: a human in a host (server and player in one program, as -t host runs it)
    /// against the meta server stand-in, and the server's own intermission.
    /// </summary>
    public class MatchJoinTests : FreshProcess
    {
        internal static void RunUntil(Func<bool> done, float seconds, float frameSeconds = 1f / 30f)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
            {
                PlayerLoop.RunFrame(frameSeconds);
                System.Threading.Thread.Sleep(2);
            }
        }

        /// <summary>The game scene as the program loads it, its network manager awake and started.</summary>
        internal static void LoadGameScene()
        {
            HostScenes.RegisterAll();
            NetworkClient.ShutdownAll();
            SceneManager.LoadScene(Scenes.Game);
            RunUntil(() => WelrenexNetworkManager.Instance != null && SceneManager.GetSceneByBuildIndex(Scenes.SharedElements).isLoaded, 5);
            PlayerLoop.RunFrame(1f / 30f);
            PlayerLoop.RunFrame(1f / 30f);
        }

        /// <summary>
        /// -t host's start: the game scene hosts at once and the preloader's meta login comes in before the
        /// player's proxy logs in to the game server (with the given session token in place of the login's), and
        /// with the login's token, until the server has let the player in.
        /// </summary>
        internal static void HostWithMetaLogin(MetaServer.MetaServerApp server, string sessionToken = null)
        {
            LoadGameScene();
            MetaServerWrapper.Login(null, response => { });
            RunUntil(() => MetaServerWrapper.LoginResponse != null, 5);
            MetaServerWrapper.LoginResponse.SessionToken = sessionToken ?? MetaServerWrapper.LoginResponse.SessionToken;
            WelrenexNetworkManager.Instance.Host();
            // Once the meta server has answered the server's start, its lock is held, so the player's login (sent a
            // frame later) waits until the server has spawned its bots and chosen the first round's monsters.
            System.Threading.SpinWait.SpinUntil(() => { lock (server.State) { return server.State.GameSessions.Count > 0; } }, 5000);
            lock (server.State)
            {
                RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.RoundInitialization, 10);
            }
            if (sessionToken == null)
            {
                // The player's login waits on the meta server: short frames keep the first round's selection open for it.
                RunUntil(() => ServerPlayerManager.AllHumanPlayers.Any(), 20, 0.001f);
            }
        }

        [Fact]
        public void TheDefensePointFallingWithAMonsterDeadAndOneAliveRevivesItThroughIntermissionBackToRunning()
        {
            var states = new List<GameStateType>();
            Action<GameStateType> onState = states.Add;
            CobraStateMachine.GameStateChanged += onState;
            try
            {
                // A dedicated server in the game scene, with its bots: two monsters and the army.
                LoadGameScene();
                GlobalConfigManager.instance.InitialUnitSelectionTime = 1;
                WelrenexNetworkManager.Instance.SimpleServer();
                Func<BaseUnit[]> monsters = () => ServerPlayerManager.AllBotPlayers.Select(bot => bot.Unit).Where(unit => unit != null && unit.IsMonster).ToArray();
                RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.Running && monsters().Count(unit => unit.Damageable.IsAlive) == 2, 20, 0.1f);

                // One monster dies, then the defense point falls to the other: the next segment comes during the
                // intermission and the round runs on.
                monsters()[0].Damageable.Kill();
                PlayerLoop.RunFrame(0.1f);
                DefensePoint.Instance.GetComponent<Damageable>().Kill();
                RunUntil(() => states.Count(state => state == GameStateType.Running) == 2, 30, 0.25f);

                Assert.Equal(new[] { GameStateType.Running, GameStateType.Intermission, GameStateType.Running }, states.SkipWhile(state => state != GameStateType.Running));
                Assert.Equal(2, RoundData.CurrentSegmentDifficulty);
                Assert.Equal(2, monsters().Count(unit => unit.Damageable.IsAlive));
            }
            finally
            {
                CobraStateMachine.GameStateChanged -= onState;
            }
        }

        [Fact]
        public void AHumanInAHostLogsInAndIsShownUnitSelection()
        {
            using (var server = MetaServer.MetaServerApp.Start())
            {
                NewPlayer(server);

                HostWithMetaLogin(server);
                RunUntil(() => HostCommands.Execute("screen").Contains("[SharedElements] Armory"), 20);

                PlayerControllerServer human = ServerPlayerManager.AllHumanPlayers.Single();
                Assert.True(human.IsLoggedIn);
                Assert.Equal("Tester", human.PlayerName);
                string screen = HostCommands.Execute("screen");
                Assert.Contains("[SharedElements] Armory", screen);
                Assert.Contains("UnitButton(Clone) [click] \"Soldier\"", screen);
                Assert.Contains("Select [click] \"SELECT\"", screen);
            }
        }

        [Fact]
        public void AHumanWhoPlaysARoundReceivesItsResultsFromTheMetaServer()
        {
            using (var server = MetaServer.MetaServerApp.Start())
            {
                MetaServer.Player player = NewPlayer(server);
                RoundOverPlayerResult? received = null;

                HostWithMetaLogin(server);
                RunUntil(() => CobraStateMachine.Instance.GameState != GameStateType.StartingGameServer, 10);
                GlobalConfigManager.instance.InitialUnitSelectionTime = 2;
                GlobalConfigManager.instance.RoundTime = 3;
                RunUntil(() => HostCommands.Execute("screen").Contains("[SharedElements] Armory"), 20);
                PlayerControllerClient.Me.ReceivedRoundOverResults += (result, mutationPoints) => received = result;
                Assert.Equal("", HostCommands.Execute("click Select"));
                RunUntil(() => received != null, 30);

                Assert.NotNull(received);
                Assert.Equal(player.PlayerId, received.Value.Id);
                Assert.Equal(player.Rank, received.Value.TotalRankPoints);
                // The results' second page: the round's stars carry its crown points to the crown chest's progress.
                Assert.True(received.Value.CrownPoints > 0);
                string progress = "CrownChestProgress \"" + received.Value.CrownPoints + "/10\"";
                RunUntil(() => HostCommands.Execute("screen").Contains(progress), 20);
                Assert.Contains(progress, HostCommands.Execute("screen"));
            }
        }

        [Fact]
        public void AHumanWhoseUnitDiesSpectatesAMonster()
        {
            using (var server = MetaServer.MetaServerApp.Start())
            {
                NewPlayer(server);
                var spawned = false;
                Action onSpawned = () => spawned = true;

                HostWithMetaLogin(server);
                RunUntil(() => HostCommands.Execute("screen").Contains("[SharedElements] Armory"), 20);
                PlayerControllerClient.LocalUnitSpawned += onSpawned;
                for (int tries = 0; tries < 10 && !spawned; tries++)
                {
                    HostCommands.Execute("click Select");
                    RunUntil(() => spawned, 3);
                }
                PlayerControllerClient.LocalUnitSpawned -= onSpawned;
                BaseUnit dead = PlayerControllerClient.Me.Unit;
                dead.Damageable.Kill();
                Func<BaseUnit> followed = () => CameraManager.instance.CurrentFollowTarget.GetComponentInParent<BaseUnit>();
                RunUntil(() => followed().IsMonster, 5);
                PlayerLoop.RunFrame(1f / 30f);

                BaseUnit spectated = followed();
                Assert.True(spectated.IsMonster && spectated.Damageable.IsAlive);
                Assert.InRange(Vector3.Distance(spectated.transform.position, dead.NetworkViewArea.transform.position), 0f, 0.5f);
            }
        }

        [Fact]
        public void APlayerWithASessionTokenTheMetaServerDoesNotKnowIsKicked()
        {
            using (var server = MetaServer.MetaServerApp.Start())
            {
                NewPlayer(server);
                HostWithMetaLogin(server, "not-a-session");
                RunUntil(() => !WelrenexNetworkManager.Instance.client.isConnected, 20);

                Assert.False(WelrenexNetworkManager.Instance.client.isConnected);
                Assert.Empty(ServerPlayerManager.AllHumanPlayers);
            }
        }

        [Fact]
        public void APlayerWhoDropsOutOfTheDedicatedServerProgramGetsItsControllerBackAndFollowsTheRoundToItsEnd()
        {
            // The server program from a copy of this build whose settings turn DebugMode on (the in-game debug panel).
            string directory = WorldJobsTests.DebugModeCopy();
            bool debugMode = StaticConfigurationManager.SharedConfiguration.DebugMode;
            var log = new List<string>();
            Application.LogCallback onLog = (condition, stackTrace, type) => log.Add(condition);
            Application.logMessageReceived += onLog;
            StaticConfigurationManager.SharedConfiguration.DebugMode = true;
            using (var meta = MetaServer.MetaServerApp.Start())
            using (System.Diagnostics.Process server = WorldJobsTests.StartServerProgram(directory))
            {
                try
                {
                    NewPlayer(meta);
                    Program.Boot(new string[0]);
                    HostCommands.Execute("wait 4");
                    HostCommands.Execute("click Play");
                    RunUntil(() => HostCommands.Execute("screen").Contains("[SharedElements] Armory"), 30);
                    Func<bool> playing = () => PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null;
                    for (int tries = 0; tries < 10 && !playing(); tries++)
                    {
                        HostCommands.Execute("click Select");
                        RunUntil(playing, 3);
                    }
                    PlayerControllerClient dropped = PlayerControllerClient.Me;

                    // The connection drops (the debug panel's ForceDisconnect); the client connects and logs in again.
                    HostCommands.Execute("click OpenDebugPanel");
                    Assert.Equal("", HostCommands.Execute("click ForceDisconnect"));
                    Func<bool> returned = () => !ReferenceEquals(PlayerControllerClient.Me, dropped) && PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null;
                    RunUntil(returned, 30);

                    Assert.True(returned());
                    Assert.DoesNotContain(log, line => line.StartsWith("Failed to spawn server object"));
                    // The debug panel's KillMonsters ends the round (again while the bots' monsters are still coming in).
                    for (int tries = 0; tries < 10 && CobraStateMachine.Instance.GameState != GameStateType.RoundOver; tries++)
                    {
                        HostCommands.Execute("click KillMonsters");
                        RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.RoundOver, 2);
                    }
                    Assert.Equal(GameStateType.RoundOver, CobraStateMachine.Instance.GameState);
                }
                finally
                {
                    server.Kill(true);
                    server.WaitForExit();
                    Application.logMessageReceived -= onLog;
                    StaticConfigurationManager.SharedConfiguration.DebugMode = debugMode;
                    System.IO.Directory.Delete(directory, true);
                }
            }
        }

        /// <summary>This device's player at the meta server stand-in, past the tutorial.</summary>
        internal static MetaServer.Player NewPlayer(MetaServer.MetaServerApp server)
        {
            var player = server.State.NewPlayer(null, null, "0:" + SystemInfo.deviceUniqueIdentifier);
            player.Name = "Tester";
            player.TutorialGamePhase = player.TutorialLobbyPhase = 5;
            return player;
        }
    }
}
