using System;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Tutorial.Types;
using Host;
using MetaServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The lobby's chest and promotion jobs as the program runs them: the host's scenes from scene 0, a returning
    /// player's login against the meta server stand-in at the shipped endpoint, the player's console commands.
    /// </summary>
    public class LobbyJobsTests : FreshProcess
    {
        private readonly MetaServerApp _metaServer = MetaServerApp.Start();

        public LobbyJobsTests()
        {
            // A player past both tutorial phases goes to the lobby; the tutorial chest unlocks in two seconds.
            _metaServer.State.Data.StartingProfile.TutorialGamePhase = (int)GameTutorialPhase.Completed;
            _metaServer.State.Data.StartingProfile.TutorialLobbyPhase = (int)LobbyTutorialPhase.Completed;
            _metaServer.State.Data.Chests["Tutorial"].UnlockSeconds = 2;
            Host.Program.Boot(new string[0]);
            // The game reads its ability table once per process: a test before this one may have read a smaller one.
            typeof(DynamicAbilityMetadataManager).GetMethod("InitData", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            WaitFor(screen => screen.Contains("DailyChests:") && !screen.Contains("[Preloader]"));
        }

        public override void Dispose()
        {
            _metaServer.Dispose();
            base.Dispose();
        }

        private Player Me => _metaServer.State.PlayerBySession(MetaServerWrapper.LoginResponse.SessionToken);

        [Fact]
        public void TheLoginsArmyChestUnlocksWithItsTimerAndOpensIntoTheArmoryAndBalance()
        {
            string row = Line(HostCommands.Execute("screen"), "ArmyChest(Clone)");
            Assert.Contains("[click] \"0h \" \"Class 1\"", row);
            Assert.Equal("ArmyChest#2 is not interactable", HostCommands.Execute("click ArmyChest#2"));

            Assert.Equal("", HostCommands.Execute("click ArmyChest"));
            Assert.Contains("Title \"Begin unlocking chest?\"", HostCommands.Execute("screen"));
            Assert.Equal("", HostCommands.Execute("click Confirm"));
            WaitFor(screen => Line(screen, "ArmyChest(Clone)").Contains("\"01s\""));
            Assert.NotNull(Me.ArmyChests[0].UnlockEnd);

            WaitFor(screen => Line(screen, "ArmyChest(Clone)").Contains("\"00s\""));
            HostCommands.Execute("wait 0.5");
            Assert.Equal("", HostCommands.Execute("click ArmyChest"));
            WaitFor(screen => screen.Contains("TAP TO CONTINUE"));

            // The tutorial chest's cards and coins, as the stand-in's data file gives them.
            Assert.Null(Me.ArmyChests[0].ChestType);
            Assert.Equal(3, PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(Assets.Scripts.Types.AbilityType.Bite).Amount);
            Assert.Contains("Coins \"" + Me.Cash + "\"", HostCommands.Execute("screen"));
            Assert.Equal(250, Me.Cash);
            Assert.Contains("ArmyChest(Clone) [click: disabled]", Line(HostCommands.Execute("screen"), "ArmyChest(Clone)"));
        }

        [Fact]
        public void TheFreeChestFromTheLoginIsClaimedOnceAndThenCountsDown()
        {
            Assert.Contains("FreeChest [click] \"OPEN\"", HostCommands.Execute("screen"));
            Assert.Equal("MonsterChest is not interactable", HostCommands.Execute("click MonsterChest"));

            Assert.Equal("", HostCommands.Execute("click FreeChest"));
            WaitFor(screen => screen.Contains("FreeChest [click: disabled] \"OPENS IN\""));

            Assert.Equal(0, Me.FreeChests);
            Assert.Contains("TAP TO CONTINUE", HostCommands.Execute("screen"));
            Assert.Contains("Coins \"" + Me.Cash + "\"", HostCommands.Execute("screen"));
            Assert.True(Me.Cash > 200);
            Assert.Equal("FreeChest is not interactable", HostCommands.Execute("click FreeChest"));
        }

        [Fact]
        public void TheLoginsPromotionShowsAndItsPurchaseIsCancelledByTheUnpaidStore()
        {
            WaitFor(screen => screen.Contains("PromotionButton [click] \"$0.00\""));

            Assert.Equal("", HostCommands.Execute("click PromotionButton"));
            WaitFor(screen => !screen.Contains("PromotionButton"));

            Assert.Equal("Canceled", _metaServer.State.Transactions.Values.Single().State);
            Assert.Equal("gems_small", _metaServer.State.Transactions.Values.Single().InternalCode);
            Assert.Equal(30, Me.Gems);
            Assert.Contains("Gems \"30\"", HostCommands.Execute("screen"));
        }

        /// <summary>The first line of the screen that names the object.</summary>
        private static string Line(string screen, string name)
        {
            return screen.Split('\n').FirstOrDefault(line => line.TrimStart().StartsWith(name)) ?? "";
        }

        /// <summary>Runs the program (paced to real time, so the stand-in's replies arrive) until the screen shows it.</summary>
        private static void WaitFor(Func<string, bool> shown)
        {
            for (int step = 0; step < 100 && !shown(HostCommands.Execute("screen")); step++)
            {
                HostCommands.Execute("wait 0.1");
            }
            Assert.True(shown(HostCommands.Execute("screen")), HostCommands.Execute("screen"));
        }
    }
}
