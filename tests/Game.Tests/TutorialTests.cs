using System;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Phases.Lobby_Phase_1;
using Assets.Scripts.Tutorial.Types;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using LobbyPhaseUpgradeAbilityPopupStep = Tutorial.Phases.Lobby_Phase_1.LobbyPhaseUpgradeAbilityPopupStep;

namespace Game.Tests
{
    /// <summary>
    /// The tutorial as a player meets it: the program's boot against the meta server stand-in, the host's scenes
    /// (scene 5 with the flow's animator controller), the player's console commands.
    /// </summary>
    public class TutorialTests : FreshProcess
    {
        [Fact]
        public void ALobbyPhaseLeftToPlayStartsWhenTheLobbyOpensAndItsStepAdvancesWhenThePlayerOpensTheArmory()
        {
            using (var server = MetaServer.MetaServerApp.Start())
            {
                // Past the game phases and the tutorial chest: the armory upgrade is next.
                var player = server.State.NewPlayer(null, null, "0:" + SystemInfo.deviceUniqueIdentifier);
                player.TutorialGamePhase = (int)GameTutorialPhase.Completed;
                player.TutorialLobbyPhase = (int)LobbyTutorialPhase.UnlockTutorialChest;

                Program.Boot(new string[0]);
                HostCommands.Execute("wait 4");

                Assert.True(SceneManager.GetSceneByBuildIndex(Scenes.Lobby).isLoaded);
                Assert.Equal(LobbyTutorialPhase.UpgradeAbility, TutorialFlowManager.CurrentTutorialLobbyPhase);
                Assert.IsType<LobbyPhaseMetaArmoryPointerStep>(TutorialStepBehaviour.Instance);
                string lobby = HostCommands.Execute("screen");
                Assert.DoesNotContain("Play [click]", lobby);
                Assert.Contains("(hand pointer)", lobby);

                HostCommands.Execute("click Leaderboards");
                HostCommands.Execute("wait 0.2");
                Assert.IsType<LobbyPhaseMetaArmoryPointerStep>(TutorialStepBehaviour.Instance);

                HostCommands.Execute("click Armory");
                HostCommands.Execute("wait 0.2");
                Assert.IsType<LobbyPhaseUpgradeAbilityPopupStep>(TutorialStepBehaviour.Instance);
            }
        }
    }
}
