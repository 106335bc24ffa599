/*
 * Each test boots the client into the lobby, or starts a server role, and acts through console
 * commands or HTTP posts to the test meta server. It then checks the screens, the meta server's
 * state and where the client's network connection is aimed. The dedicated server's port is set to
 * ClosedPort, so the client's connection is refused and only its aim is checked. Each test
 * instance starts its own meta server and records ConnectLocal and DebugMode; Dispose stops the
 * server and restores those two settings, and a test restores any other setting it changes itself.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Types;
using Host;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Jobs that cross programs, from the client's start as the program runs it: the host's scenes, the player's
    /// console commands, the meta server stand-in at the shipped endpoint; the other player's or the server's
    /// side is what the stand-in holds or is told.
    /// </summary>
    public class IntegrationJobsTests : FreshProcess
    {
        /// <summary>
        /// Started when xUnit creates the instance, once per test, so each test begins with a fresh
        /// meta server state.
        /// </summary>
        private readonly MetaServer.MetaServerApp _server = MetaServer.MetaServerApp.Start();
        /// <summary>
        /// Values as the test found them, for Dispose to put back.
        /// </summary>
        private readonly bool _connectLocal = StaticConfigurationManager.ClientConfiguration.ConnectLocal;
        private readonly bool _debugMode = StaticConfigurationManager.SharedConfiguration.DebugMode;

        public override void Dispose()
        {
            // The meta server stops first; the settings are then restored before FreshProcess's
            // own Dispose runs.
            _server.Dispose();
            StaticConfigurationManager.ClientConfiguration.ConnectLocal = _connectLocal;
            StaticConfigurationManager.SharedConfiguration.DebugMode = _debugMode;
            base.Dispose();
        }

        /// <summary>This device's player, past the tutorial, and the client booted into the lobby.</summary>
        private MetaServer.Player BootIntoLobby(string name)
        {
            // Keyed by id type 0 and this device's id, so the client's login finds this player.
            var player = _server.State.NewPlayer(null, null, "0:" + SystemInfo.deviceUniqueIdentifier);
            player.Name = name;
            player.TutorialGamePhase = player.TutorialLobbyPhase = 5;
            Program.Boot(new string[0]);
            HostCommands.Execute("wait 4");
            // Fails here if the boot did not reach the lobby, before the caller's steps run.
            Assert.Contains("Play [click] \"PLAY\"", HostCommands.Execute("screen"));
            return player;
        }

        /// <summary>No program listens there: the client's connection is refused, its aim is what counts.</summary>
        private static int ClosedPort()
        {
            // Port 0 lets the system pick a free port; the listener stops straight away, so
            // nothing listens there.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void AssertConnectingToTheDedicatedServer(MetaServer.Player player)
        {
            Assert.True(SceneManager.GetSceneByBuildIndex(Scenes.Game).isLoaded);
            Assert.False(SceneManager.GetSceneByBuildIndex(Scenes.Lobby).isLoaded);
            var manager = WelrenexNetworkManager.Instance;
            Assert.True(WelrenexNetworkManager.IsClient);
            Assert.False(WelrenexNetworkManager.IsServer);
            // The client aims at the address and port the meta server holds for the dedicated
            // server.
            Assert.Equal(_server.State.Data.DedicatedServer.Address, manager.networkAddress);
            Assert.Equal(_server.State.Data.DedicatedServer.Port, manager.networkPort);
            // The player session the client carries maps to this player in the meta server.
            Assert.Equal(player.PlayerId, _server.State.PlayerIdByPlayerSession[WelrenexNetworkManager.PlayerSessionId]);
        }

        [Fact]
        public void TheFirstLoginStartsASessionAndALostMetaServerShowsThePopupWhoseOkLogsInAgain()
        {
            BootIntoLobby("Tester");
            string firstToken = MetaServerWrapper.LoginResponse.SessionToken;
            // The client's session id is the login token and its timestamp joined by an
            // underscore.
            Assert.Equal(firstToken + "_" + MetaServerWrapper.LoginResponse.Timestamp, ClientSessionManager.SessionId);

            // The meta server stops: after 20 s without an answer in the lobby the player is told.
            _server.Dispose();
            // 26 frames of 1 s run past the 20 s limit; the short sleeps also let real time pass
            // between frames.
            for (var second = 0; second < 26; second++)
            {
                PlayerLoop.RunFrame(1f);
                System.Threading.Thread.Sleep(30);
            }
            string lost = HostCommands.Execute("screen");
            Assert.Contains("Title \"PROBLEM CONNECTING\"", lost);

            using (var again = MetaServer.MetaServerApp.Start())
            {
                // The new meta server has no players, so this device's player is created again,
                // past the tutorial.
                var same = again.State.NewPlayer(null, null, "0:" + SystemInfo.deviceUniqueIdentifier);
                same.TutorialGamePhase = same.TutorialLobbyPhase = 5;
                Assert.Equal("", HostCommands.Execute("click Confirm"));
                HostCommands.Execute("wait 5");
                Assert.Contains("Play [click] \"PLAY\"", HostCommands.Execute("screen"));
                // The login after OK is a new session: a new token, and a session id built from
                // it.
                Assert.NotEqual(firstToken, MetaServerWrapper.LoginResponse.SessionToken);
                Assert.StartsWith(MetaServerWrapper.LoginResponse.SessionToken + "_", ClientSessionManager.SessionId);
            }
        }

        [Fact]
        public void JoinOnAFriendInAGameTakesTheClientToThatGamesServer()
        {
            // With ConnectLocal off the client uses the address from the meta server, and the
            // closed port keeps the connection from going through.
            StaticConfigurationManager.ClientConfiguration.ConnectLocal = false;
            _server.State.Data.DedicatedServer.Port = ClosedPort();
            MetaServer.Player player = BootIntoLobby("Tester");

            HostCommands.Execute("click Friends");
            HostCommands.Execute("wait 1");
            string friends = HostCommands.Execute("screen");
            Assert.Contains("Status \"In Squad\"", friends);
            // Only a friend in a game can be joined: the first friend's Join is the one in a game.
            Assert.Equal("", HostCommands.Execute("click Join"));
            HostCommands.Execute("wait 3");

            AssertConnectingToTheDedicatedServer(player);
        }

        [Fact]
        public void ASquadInviteShowsOnTheFriendsScreenAndItsAcceptReachesTheInviterAndTakesThemBothToAGame()
        {
            StaticConfigurationManager.ClientConfiguration.ConnectLocal = false;
            _server.State.Data.DedicatedServer.Port = ClosedPort();
            MetaServer.Player player = BootIntoLobby("Tester");
            // The inviter: another device's player, a friend of this one, in its own lobby.
            var inviter = _server.State.NewPlayer(null, null, "0:other-device");
            inviter.Name = "Inviter";
            inviter.Friends.Add(player.PublicId);
            player.Friends.Add(inviter.PublicId);
            // A session token for the inviter, so the meta server takes the invite posted below as
            // theirs.
            _server.State.PlayerIdBySessionToken["inviter-token"] = inviter.PlayerId;

            using (var http = new HttpClient())
            {
                string body = "{\"FriendId\":\"" + player.PublicId + "\",\"SessionToken\":\"inviter-token\"}";
                // Result blocks until the answer arrives, and EnsureSuccessStatusCode fails the
                // test on an error status.
                http.PostAsync(_server.Url + "v1/squad_invite", new StringContent(body, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
            }
            HostCommands.Execute("wait 2");
            string invited = HostCommands.Execute("screen");
            Assert.Contains("Inviter", invited);
            Assert.Contains("AcceptInvite [click]", invited);

            Assert.Equal("", HostCommands.Execute("click AcceptInvite"));
            HostCommands.Execute("wait 3");

            // The messages the meta server holds for the inviter, from the first one, with a wait
            // of zero; the accept and a matchmake message must be among them.
            string heard = string.Join("\n", _server.State.Realtime.Poll(inviter.PlayerId, 0, TimeSpan.Zero).Result.messages);
            Assert.Contains("\"Reason\":\"Accept\"", heard);
            Assert.Contains("\"Type\":\"Matchmake\"", heard);
            AssertConnectingToTheDedicatedServer(player);
        }

        [Fact]
        public void JoinOnAFriendBackInTheLobbyInvitesThemToASquadAndTheirRejectReachesTheInviter()
        {
            MetaServer.Player player = BootIntoLobby("Tester");
            HostCommands.Execute("click Friends");
            HostCommands.Execute("wait 1");
            Assert.Contains("Status \"In Squad\"", HostCommands.Execute("screen"));
            // The friend shown in a game is back in the lobby when Join is clicked: the list reloads under the popup.
            var bob = _server.State.PlayerByPublicId("B0002");
            bob.FixedStatus = "Online";
            Assert.Equal("", HostCommands.Execute("click Join"));
            HostCommands.Execute("wait 1");
            Assert.Contains("Content \"Bob isn't playing right now.", HostCommands.Execute("screen"));
            // Yes sends a squad invite instead, and the client then waits for the answer.
            Assert.Equal("", HostCommands.Execute("click Yes"));
            HostCommands.Execute("wait 1");
            Assert.Contains("WaitingText \"Waiting for friend to respond\"", HostCommands.Execute("screen"));

            // Bob's answer is posted with his own session token.
            _server.State.PlayerIdBySessionToken["bob-token"] = bob.PlayerId;
            using (var http = new HttpClient())
            {
                string body = "{\"FriendId\":\"" + player.PublicId + "\",\"Action\":3,\"SessionToken\":\"bob-token\"}";
                http.PostAsync(_server.Url + "v1/squad_message", new StringContent(body, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
            }
            HostCommands.Execute("wait 2");
            Assert.Contains("Title \"Friend rejected squad\"", HostCommands.Execute("screen"));
        }

        [Fact]
        public void PlayFindsAMatchAndTheClientConnectsToTheDedicatedServerMatchmakingNamed()
        {
            StaticConfigurationManager.ClientConfiguration.ConnectLocal = false;
            _server.State.Data.DedicatedServer.Port = ClosedPort();
            MetaServer.Player player = BootIntoLobby("Tester");

            Assert.Equal("", HostCommands.Execute("click Play"));
            HostCommands.Execute("wait 0.2");
            // 0.2 s after Play the screen shows CONNECTING; 4 s more let the client reach the
            // connect.
            Assert.Contains("CONNECTING", HostCommands.Execute("screen"));
            HostCommands.Execute("wait 4");

            AssertConnectingToTheDedicatedServer(player);
        }

        [Fact]
        public void TheDebugPanelOpensOnlyInDebugModeAndItsTogglesChangeTheSettings()
        {
            // Dispose restores the value found at the start.
            StaticConfigurationManager.SharedConfiguration.DebugMode = false;
            BootIntoLobby("Tester");
            HostCommands.Execute("click DebugButton");
            Assert.DoesNotContain("ConnectLocal [toggle", HostCommands.Execute("screen"));

            StaticConfigurationManager.SharedConfiguration.DebugMode = true;
            HostCommands.Execute("click DebugButton");
            bool connectLocal = StaticConfigurationManager.ClientConfiguration.ConnectLocal;
            // The toggle line shows the current setting, on or off, and a click flips the setting
            // itself.
            Assert.Contains("ConnectLocal [toggle: " + (connectLocal ? "on" : "off") + "]", HostCommands.Execute("screen"));
            Assert.Equal("", HostCommands.Execute("click ConnectLocal"));
            Assert.Equal(!connectLocal, StaticConfigurationManager.ClientConfiguration.ConnectLocal);
            bool monsterOverride = StaticConfigurationManager.ClientConfiguration.MonsterOverride;
            Assert.Equal("", HostCommands.Execute("click MonsterOverride"));
            Assert.Equal(!monsterOverride, StaticConfigurationManager.ClientConfiguration.MonsterOverride);
            // MonsterOverride is not among the values Dispose restores, so it is put back here.
            StaticConfigurationManager.ClientConfiguration.MonsterOverride = monsterOverride;
        }

        [Fact]
        public void WithLogShippingOnTheStartedDedicatedServerShipsItsWarningsOnceTheBatchIsFull()
        {
            var config = StaticConfigurationManager.GameServerConfiguration;
            bool logToSqs = config.LogToSqs;
            string sqsLogUrl = config.SqsLogUrl;
            // Log shipping is turned on and aimed at the meta server's queue address; both values
            // go back in finally.
            config.LogToSqs = true;
            config.SqsLogUrl = _server.Url + "sqs/logs";
            // A dedicated server: no client runs in its process.
            NetworkClient.ShutdownAll();
            try
            {
                HostScenes.RegisterAll();
                SceneManager.LoadScene(Scenes.Game, LoadSceneMode.Additive);
                // Up to 50 frames of 0.02 s for the loaded scene's network manager to appear.
                for (var frame = 0; frame < 50 && WelrenexNetworkManager.Instance == null; frame++)
                {
                    PlayerLoop.RunFrame(0.02f);
                }
                SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(Scenes.Game));
                // A free port with nothing listening on it, for the server to use.
                WelrenexNetworkManager.Instance.networkPort = ClosedPort();
                WelrenexNetworkManager.Instance.SimpleServer();

                // 50 warnings; the last message sent must hold both the first and the last
                // warning, so all 50 went out in one batch.
                for (var line = 0; line < 50; line++)
                {
                    Debug.LogWarning("shipped warning " + line);
                }
                // The sender's private static communicator, read by reflection to see what was
                // sent and where.
                var communicator = (InfraClient.SQS.SqsCommunicator)typeof(Assets.Scripts.Utils.SQSLogSender)
                    .GetField("_communicator", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.Equal(config.SqsLogUrl, communicator.QueueUrl);
                Assert.Contains("shipped warning 0", communicator.LastMessage);
                Assert.Contains("shipped warning 49", communicator.LastMessage);
                // Severity is sent as the number of the Warning level.
                Assert.Contains("\"Severity\":" + (int)Assets.Scripts.Types.LogSeverityLevel.Warning, communicator.LastMessage);
            }
            finally
            {
                config.LogToSqs = logToSqs;
                config.SqsLogUrl = sqsLogUrl;
                NetworkServer.Shutdown();
                typeof(WelrenexNetworkManager).GetProperty(nameof(WelrenexNetworkManager.IsServer)).SetValue(null, false);
            }
        }
    }
}
