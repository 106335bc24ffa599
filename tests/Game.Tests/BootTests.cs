using System;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The client's start as the program runs it: scene 0 loaded by the host, the host's scenes, the player's
    /// console commands, a meta server at the shipped endpoint (or none).
    /// </summary>
    public class BootTests : IDisposable
    {
        private const int Empty = 99;

        public BootTests()
        {
            Leave();
        }

        public void Dispose()
        {
            Leave();
        }

        /// <summary>
        /// Leaves every scene and every object (those kept across scenes, and singletons a leaving object asked for
        /// again), and the login, as a new process would have them.
        /// </summary>
        private static void Leave()
        {
            SceneManager.RegisterSceneLoader(Empty, "Empty", () => { });
            SceneManager.LoadScene(Empty);
            PlayerLoop.RunFrame(0.02f);
            for (int pass = 0; pass < 3; pass++)
            {
                foreach (GameObject root in UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null && g.GetComponent<MideRel.Utils.JBMonoHelper>() == null))
                {
                    UnityEngine.Object.Destroy(root);
                }
                PlayerLoop.RunFrame(0.02f);
            }
            PlayerLoop.QuitRequested = false;
            MetaServerWrapper.LoginResponse = null;
            typeof(MetaServerWrapper).GetField("_isNewSession", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            typeof(MetaServerWrapper).GetField("_sessionToken", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            PlayerMetaStateClientManager.ClientInstance = null;
        }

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

                Program.Boot(new string[0]);
                HostCommands.Execute("wait 4");

                string lobby = HostCommands.Execute("screen");
                Assert.True(SceneManager.GetSceneByBuildIndex(Scenes.Lobby).isLoaded);
                Assert.False(SceneManager.GetSceneByBuildIndex(Scenes.Preloader).isLoaded);
                Assert.Contains("Play [click] \"PLAY\"", lobby);
                Assert.Contains("Coins \"1,234\"", lobby);
                Assert.Contains("Gems \"56\"", lobby);

                HostCommands.Execute("click Leaderboards");
                HostCommands.Execute("wait 0.5");
                string leaderboards = HostCommands.Execute("screen");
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
            Program.Boot(new string[0]);
            HostCommands.Execute("wait 2");

            string screen = HostCommands.Execute("screen");
            Assert.Contains("Title \"Failed to connect\"", screen);
            Assert.Contains("Confirm [click] \"OK\"", screen);
            Assert.Contains("Status \"LOADING\"", screen);
            Assert.Null(MetaServerWrapper.LoginResponse);

            Assert.Equal("", HostCommands.Execute("click Confirm"));
            Assert.DoesNotContain("Failed to connect", HostCommands.Execute("screen"));
            HostCommands.Execute("wait 1");
            Assert.Contains("Title \"Failed to connect\"", HostCommands.Execute("screen"));
            Assert.False(SceneManager.GetSceneByBuildIndex(Scenes.Lobby).isLoaded);
        }
    }
}
