/*
 * Boots the client in-process, against a test meta server or none, and drives it through the
 * host's console commands. "screen" lists the shown elements with their state and text. "click"
 * and "type" act on an element by name and answer with an empty string when the action is taken.
 * The tests cover the lobby and its meta screens, the failed-connection and maintenance popups,
 * the tutorial start, name entry, analytics events and remote content download. Settings a test
 * changes on the shared static configuration objects are put back in finally blocks, because every
 * test in the process reads the same objects.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Serialization;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using Host;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The client's start as the program runs it: scene 0 loaded by the host, the host's scenes, the player's
    /// console commands, a meta server at the shipped endpoint (or none).
    /// </summary>
    public class BootTests : FreshProcess
    {
        [Fact]
        public void AReturningPlayerBootsIntoTheLobbyAndTheTopBarOpensEachMetaScreen()
        {
            using (var server = MetaServer.MetaServerApp.Start())
            {
                // This device's player (the stand-in keys players by id type and device id), past the tutorial.
                var player = server.State.NewPlayer(null, null, "0:" + SystemInfo.deviceUniqueIdentifier);
                player.Name = "Tester";
                player.Cash = 1234;
                player.Gems = 56;
                player.TutorialGamePhase = player.TutorialLobbyPhase = 5;

                // Boots with no command-line arguments; the wait that follows gives login and
                // scene loading 4 s.
                Program.Boot(new string[0]);
                HostCommands.Execute("wait 4");

                string lobby = HostCommands.Execute("screen");
                Assert.True(SceneManager.GetSceneByBuildIndex(Scenes.Lobby).isLoaded);
                // The preloader scene is gone once the lobby is up.
                Assert.False(SceneManager.GetSceneByBuildIndex(Scenes.Preloader).isLoaded);
                Assert.Contains("Play [click] \"PLAY\"", lobby);
                // Cash of 1234 is shown with a thousands separator, as "1,234".
                Assert.Contains("Coins \"1,234\"", lobby);
                Assert.Contains("Gems \"56\"", lobby);

                HostCommands.Execute("click Leaderboards");
                HostCommands.Execute("wait 0.5");
                string leaderboards = HostCommands.Execute("screen");
                // After each click, the screen check looks for the new screen's own content and
                // for the absence of the previous screen's marker.
                Assert.DoesNotContain("PLAY", leaderboards);
                Assert.Contains("Tester", leaderboards);

                HostCommands.Execute("click Armory");
                HostCommands.Execute("wait 0.2");
                string armory = HostCommands.Execute("screen");
                Assert.Contains("[SharedElements] Armory", armory);
                Assert.DoesNotContain("Tester", armory);

                HostCommands.Execute("click Shop");
                HostCommands.Execute("wait 0.2");
                string shop = HostCommands.Execute("screen");
                Assert.Contains("[Store] StoreScreen", shop);
                Assert.DoesNotContain("[SharedElements] Armory", shop);

                HostCommands.Execute("click Store");
                HostCommands.Execute("wait 0.2");
                string store = HostCommands.Execute("screen");
                Assert.Contains("StorePackage", store);
                Assert.DoesNotContain("[Store] StoreScreen", store);

                HostCommands.Execute("click Lobby");
                HostCommands.Execute("wait 0.2");
                string back = HostCommands.Execute("screen");
                Assert.Contains("Play [click] \"PLAY\"", back);
                Assert.DoesNotContain("StorePackage", back);
            }
        }

        [Fact]
        public void WithNoMetaServerTheBootShowsTheRetryPopupAndOkTriesAgain()
        {
            // No meta server is started, so the login fails.
            Program.Boot(new string[0]);
            HostCommands.Execute("wait 2");

            string screen = HostCommands.Execute("screen");
            Assert.Contains("Title \"Failed to connect\"", screen);
            Assert.Contains("Confirm [click] \"OK\"", screen);
            // The status stays LOADING under the popup, and no login response is kept.
            Assert.Contains("Status \"LOADING\"", screen);
            Assert.Null(MetaServerWrapper.LoginResponse);

            // The click is taken and the popup closes; the login is tried again, and a second
            // later it fails and the popup is back.
            Assert.Equal("", HostCommands.Execute("click Confirm"));
            Assert.DoesNotContain("Failed to connect", HostCommands.Execute("screen"));
            HostCommands.Execute("wait 1");
            Assert.Contains("Title \"Failed to connect\"", HostCommands.Execute("screen"));
            Assert.False(SceneManager.GetSceneByBuildIndex(Scenes.Lobby).isLoaded);
        }

        /// <summary>
        /// The game reads where it downloads its data from once per process, and only with remote assets on (as a
        /// program started with that setting does): read so before any test, the setting then back as shipped.
        /// </summary>
        [ModuleInitializer]
        internal static void ReadTheContentAddressAsWithRemoteAssetsOn()
        {
            var shared = StaticConfigurationManager.SharedConfiguration;
            bool shipped = shared.LoadAssetsRemotely;
            shared.LoadAssetsRemotely = true;
            // Runs GameResourceSerializationManager's static constructor now, which happens at
            // most once per process, while the setting is on; later changes to LoadAssetsRemotely
            // do not reach what it read.
            RuntimeHelpers.RunClassConstructor(typeof(GameResourceSerializationManager).TypeHandle);
            // Tests start from the shipped value; the remote-assets test turns the setting on
            // itself.
            shared.LoadAssetsRemotely = shipped;
        }

        [Fact]
        public void MaintenanceHoldsTheBootAtItsPopupAndOnceOverANewPlayerIsTakenToTheTutorialsFirstGame()
        {
            using (var server = MetaServer.MetaServerApp.Start())
            {
                // With maintenance on, the boot stops at a popup that has no Confirm button and
                // whose body refuses clicks.
                server.State.MaintenanceMode = true;
                Program.Boot(new string[0]);
                HostCommands.Execute("wait 3");
                string screen = HostCommands.Execute("screen");
                Assert.Contains("Title \"Game under maintenance\"", screen);
                Assert.DoesNotContain("Confirm [click]", screen);
                // A refused click answers with a reason instead of an empty string.
                Assert.Equal("Body is not interactable", HostCommands.Execute("click Body"));
                Assert.Null(MetaServerWrapper.LoginResponse);

                // The second boot in the same test comes after Reset(), with maintenance off.
                Reset();
                server.State.MaintenanceMode = false;
                Program.Boot(new string[0]);
                HostCommands.Execute("wait 4");
                // No player existed before, so login creates one at the New tutorial phase, and
                // the game and tutorial scenes load in place of the lobby.
                Assert.Equal(Assets.Scripts.Tutorial.Types.GameTutorialPhase.New, MetaServerWrapper.LoginResponse.TutorialGamePhase);
                Assert.True(TutorialFlowManager.IsTutorialActive);
                Assert.True(SceneManager.GetSceneByBuildIndex(Scenes.Game).isLoaded);
                Assert.True(SceneManager.GetSceneByBuildIndex(Scenes.TutorialElements).isLoaded);
                Assert.False(SceneManager.GetSceneByBuildIndex(Scenes.Lobby).isLoaded);
            }
        }

        [Fact]
        public void WithTheTutorialOffANewPlayerIsAskedForANameAndOnlyOneOfThreeLettersOrMoreIsKept()
        {
            // Read first and put back in finally, because every test shares the configuration
            // object.
            var client = StaticConfigurationManager.ClientConfiguration;
            bool tutorial = client.TutorialEnabled;
            client.TutorialEnabled = false;
            try
            {
                using (var server = MetaServer.MetaServerApp.Start())
                {
                    Program.Boot(new string[0]);
                    HostCommands.Execute("wait 4");
                    // The player the meta server created at login, found by the session token the
                    // client holds.
                    var player = server.State.PlayerBySession(MetaServerWrapper.LoginResponse.SessionToken);
                    Assert.Contains("[Lobby] EnterName", HostCommands.Execute("screen"));

                    // Two letters: the save is refused, the server's name stays empty and SaveName
                    // is still shown.
                    Assert.Equal("", HostCommands.Execute("type Name Al"));
                    Assert.Equal("", HostCommands.Execute("click SaveName"));
                    HostCommands.Execute("wait 0.5");
                    Assert.Equal("", player.Name);
                    Assert.Contains("SaveName [click]", HostCommands.Execute("screen"));

                    Assert.Equal("", HostCommands.Execute("type Name Alice"));
                    Assert.Equal("", HostCommands.Execute("click SaveName"));
                    // Polls the screen until the name form is gone, with a limit of 5.
                    MatchJoinTests.RunUntil(() => !HostCommands.Execute("screen").Contains("SaveName"), 5);
                    Assert.Equal("Alice", player.Name);
                    Assert.DoesNotContain("SaveName", HostCommands.Execute("screen"));
                    Assert.Contains("Play [click]", HostCommands.Execute("screen"));
                }
            }
            finally
            {
                client.TutorialEnabled = tutorial;
            }
        }

        [Fact]
        public void WithAnalyticsOnTheSessionTheLobbyAndAPurchaseAreRaisedWithTheirData()
        {
            var shared = StaticConfigurationManager.SharedConfiguration;
            bool analytics = shared.AnalyticsEnabled;
            var events = new List<string>();
            // Analytics events are picked out of the log, where each appears as "Analytics event
            // <name>: " followed by its data.
            Application.LogCallback heard = (message, stack, type) =>
            {
                if (message.StartsWith("Analytics event ")) events.Add(message);
            };
            shared.AnalyticsEnabled = true;
            Application.logMessageReceived += heard;
            try
            {
                using (var server = MetaServer.MetaServerApp.Start())
                {
                    var player = server.State.NewPlayer(null, null, "0:" + SystemInfo.deviceUniqueIdentifier);
                    player.Name = "Tester";
                    player.TutorialGamePhase = player.TutorialLobbyPhase = 5;
                    Program.Boot(new string[0]);
                    HostCommands.Execute("wait 4");

                    Assert.Contains(events, e => e.StartsWith("Analytics event Session_Start: ") && e.Contains("\"PlayerName\":\"Tester\""));
                    Assert.Contains(events, e => e.StartsWith("Analytics event Lobby_Enter: ") && e.Contains("\"PlayerId\":\"" + player.PublicId + "\""));

                    HostCommands.Execute("click Shop");
                    HostCommands.Execute("wait 0.3");
                    // The coins item, then the Confirm button of its confirm popup, addressed by
                    // path.
                    HostCommands.Execute("click CoinsItem");
                    HostCommands.Execute("click ConfirmCoinsPopup/Confirm");
                    HostCommands.Execute("wait 1");
                    // Single also checks that exactly one Store_Acquire event was raised.
                    string purchase = events.Single(e => e.StartsWith("Analytics event Store_Acquire: "));
                    Assert.Contains("\"JellyPackageID\":\"coins_small\"", purchase);
                    Assert.Contains("\"ItemAmount\":250", purchase);
                    Assert.Contains("\"PurchaseStatus\":\"Ok\"", purchase);
                }
            }
            finally
            {
                Application.logMessageReceived -= heard;
                shared.AnalyticsEnabled = analytics;
            }
        }

        [Fact]
        public void WithRemoteAssetsOnAStartingGameServerLoadsTheContentVersionTheMetaServerNamesIntoItsPrefabs()
        {
            var shared = StaticConfigurationManager.SharedConfiguration;
            // The download cache is deleted so the content must be fetched; data.zip can only
            // appear under Data/7 if version 7 was downloaded.
            string cache = Path.Combine(Application.persistentDataPath, "Data");
            if (Directory.Exists(cache)) Directory.Delete(cache, true);
            shared.LoadAssetsRemotely = true;
            try
            {
                using (var server = MetaServer.MetaServerApp.Start())
                {
                    // The version the meta server names, which the game server is expected to
                    // fetch.
                    server.State.Data.ContentVersion = "7";
                    // A dedicated server: no client runs in its process.
                    NetworkClient.ShutdownAll();
                    SceneManager.LoadScene(Scenes.Game, LoadSceneMode.Additive);
                    // Up to 50 waits of 0.1 s, 5 s in all, for the loaded scene's network manager
                    // to appear.
                    for (int step = 0; step < 50 && WelrenexNetworkManager.Instance == null; step++) HostCommands.Execute("wait 0.1");
                    SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(Scenes.Game));
                    WelrenexNetworkManager.Instance.Server();
                    // The same limit of 5 s for the content version to be loaded.
                    for (int step = 0; step < 50 && GameResourceSerializationManager.CurrentVersion == null; step++) HostCommands.Execute("wait 0.1");

                    Assert.Equal("7", GameResourceSerializationManager.CurrentVersion);
                    // dontListen false: the server listens for clients.
                    Assert.False(NetworkServer.dontListen);
                    Assert.True(File.Exists(Path.Combine(cache, "7", "data.zip")));
                    // Read from the prefabs after the downloaded data has been loaded into them.
                    Assert.Equal(6f, PrefabField(AbilityType.PersonalShield, "_duration"));
                    Assert.Equal(4f, PrefabField(AbilityType.PersonalShieldArea, "_shieldDuration"));
                }
            }
            finally
            {
                // Back to off, the value the module initializer leaves at start.
                shared.LoadAssetsRemotely = false;
                NetworkServer.Shutdown();
                typeof(WelrenexNetworkManager).GetProperty(nameof(WelrenexNetworkManager.IsServer)).SetValue(null, false);
            }
        }

        /// <summary>
        /// Reads a private field of the ability's prefab; without the base-type walk of a loop,
        /// GetField sees only private fields declared on the prefab's own type.
        /// </summary>
        private static object PrefabField(AbilityType type, string field)
        {
            var prefab = GameResourceManager.AbilityResourceManager.GetPrefab(type);
            return prefab.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(prefab);
        }
    }
}
