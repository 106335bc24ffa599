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

        public void Dispose()
        {
            // Leaves every scene and the kept objects, and the login, as a new process would have them.
            SceneManager.RegisterSceneLoader(Empty, "Empty", () => { });
            SceneManager.LoadScene(Empty);
            PlayerLoop.RunFrame(0.02f);
            foreach (GameObject kept in UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null && g.scene.buildIndex == -1 && g.scene.name == "DontDestroyOnLoad"))
            {
                UnityEngine.Object.Destroy(kept);
            }
            PlayerLoop.RunFrame(0.02f);
            PlayerLoop.QuitRequested = false;
            MetaServerWrapper.LoginResponse = null;
            typeof(MetaServerWrapper).GetField("_isNewSession", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            typeof(MetaServerWrapper).GetField("_sessionToken", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            PlayerMetaStateClientManager.ClientInstance = null;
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
